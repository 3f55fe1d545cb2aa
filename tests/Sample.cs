using System;
using System.IO;
using NationalInstruments.Internal.VSCodeGeneration;
using Xunit;

// Each call into Visual Studio waits 200 ms (AsynchronousCall.MakeCall), so the test classes run side by side.
[assembly: CollectionBehavior(MaxParallelThreads = 8)]

/// <summary>A fresh copy of tests/data, with the stand-in of Visual Studio started on it.</summary>
public class Sample : IDisposable
{
    public readonly string Root = Path.Combine(Path.GetTempPath(), "VSCodeGenerationTests", Guid.NewGuid().ToString("N"));
    public readonly CodeGenImpl CodeGen = new CodeGenImpl();
    public readonly EnvDTE._DTE Dte;

    public Sample(bool withSolution = true)
    {
        string data = Path.Combine(AppContext.BaseDirectory, "data");
        foreach (string file in Directory.GetFiles(data, "*", SearchOption.AllDirectories))
        {
            string copy = Path.Combine(Root, Path.GetRelativePath(data, file));
            Directory.CreateDirectory(Path.GetDirectoryName(copy));
            System.IO.File.Copy(file, copy);
        }
        Dte = VisualStudioStandIn.DTE.Start(withSolution ? File("Sample.sln") : null);
    }

    public string File(string relativePath)
    {
        return Path.Combine(Root, relativePath);
    }

    public string Text(string relativePath)
    {
        return System.IO.File.ReadAllText(File(relativePath));
    }

    public EnvDTE.Project Project(string relativePath)
    {
        EnvDTE.Project project;
        if (!CodeGen.DoesProjectExistInSolution(Dte, File(relativePath), out project))
            project = CodeGen.AddProjectToSolution(Dte, File(relativePath));
        return project;
    }

    public EnvDTE.ProjectItem Source(EnvDTE.Project project, string relativePath)
    {
        EnvDTE.ProjectItem source;
        if (!CodeGen.DoesSourceExistInProject(Dte, project, File(relativePath), out source))
            source = CodeGen.AddSourceToProject(Dte, project, File(relativePath));
        return source;
    }

    /// <summary>The line and column of the caret in the source's document.</summary>
    public (int, int) Caret(EnvDTE.ProjectItem source)
    {
        EnvDTE.TextPoint caret = ((EnvDTE.TextDocument)source.Document.Object("TextDocument")).Selection.ActivePoint;
        return (caret.Line, caret.LineCharOffset);
    }

    /// <summary>The line and column of the first fragment in the text after another.</summary>
    public static (int, int) Position(string text, string fragment, string after)
    {
        int offset = text.IndexOf(fragment, text.IndexOf(after, StringComparison.Ordinal), StringComparison.Ordinal);
        int lineStart = text.LastIndexOf('\n', offset) + 1;
        return (text.Substring(0, offset).Split('\n').Length, offset - lineStart + 1);
    }

    public void Dispose()
    {
        Directory.Delete(Root, true);
    }
}
