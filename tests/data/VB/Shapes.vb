Imports System

Namespace Sample
    Public Class Shapes
        Public Function Area(ByVal width As Integer, ByVal height As Integer) As Integer
            Return width * height
        End Function

        Public Sub Reset()
        End Sub
    End Class
End Namespace
