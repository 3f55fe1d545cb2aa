Imports System

Namespace Sample
    Public Class Shapes
        Public Function Area(ByVal width As Integer, ByVal height As Integer) As Integer
            Return width * height
        End Function

        Public Sub Reset()
        End Sub

        Public Shared Function Resize(ByVal value As Double, Optional ByVal factor As Double = 2) As Double
            Return value / factor
        End Function
    End Class
End Namespace
