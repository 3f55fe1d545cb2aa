Public Class Template
    Public Sub Fill(ByVal folders() As System.Environment.SpecialFolder)
        folders(0) = System.Environment.SpecialFolder.Desktop
    End Sub
End Class
