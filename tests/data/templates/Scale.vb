Imports System.Text

Public Class Template
    Public Shared Function Scale(ByVal value As Double, Optional ByVal factor As Double = 2) As Double
        Return value * factor
    End Function
End Class
