using System;
using System.IO;
using NationalInstruments.Internal.VSCodeGeneration;
using Xunit;

// The stand-in keeps one console and writes the sample files, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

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

    public void Dispose()
    {
        Directory.Delete(Root, true);
    }
}
