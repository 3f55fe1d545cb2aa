Public Class Template
    Public Sub Fill(ByVal values() As Integer)
        values(0) = 1
    End Sub
End Class
