/*
 * Each test builds its own disposable Sample, which gives a DTE, a CodeGenImpl and paths into the
 * sample files, so projects or sources one test adds never reach another. The tests drive
 * CodeGenImpl's solution, project and source jobs, and check both the values returned and the
 * VSErrorType carried by each VSException. A missing project makes a lookup return false, while a
 * missing source file throws.
 */
using System;
using System.IO;
using NationalInstruments.Internal.VSCodeGeneration;
using Xunit;

// The solution, project and source jobs, through CodeGenImpl on the Visual Studio stand-in.
public class SolutionJobTests
{
    [Fact]
    public void LaunchNewProjectWizardRunsTheNewProjectCommand()
    {
        using Sample sample = new Sample();
        // The wizard call reports through the console, so Console.Out is redirected into a buffer.
        StringWriter output = new StringWriter();
        TextWriter console = Console.Out;
        Console.SetOut(output);
        try
        {
            sample.CodeGen.LaunchNewProjectWizard(sample.Dte);
        }
        finally
        {
            // Restored in finally so a throwing call can't leave the console redirected for later
            // tests.
            Console.SetOut(console);
        }
        Assert.Contains("File.NewProject", output.ToString());
    }

    [Fact]
    public void DoesProjectExistInSolutionFindsOnlyTheSolutionsProjects()
    {
        using Sample sample = new Sample();
        EnvDTE.Project project;
        // Calc.csproj is in the solution, and the out parameter returns it.
        Assert.True(sample.CodeGen.DoesProjectExistInSolution(sample.Dte, sample.File("CSharp/Calc.csproj"), out project));
        Assert.Equal(sample.File("CSharp/Calc.csproj"), project.FullName);
        // Shapes.vbproj is a known sample file but isn't in the default solution, so the lookup
        // misses and project comes back null.
        Assert.False(sample.CodeGen.DoesProjectExistInSolution(sample.Dte, sample.File("VB/Shapes.vbproj"), out project));
        Assert.Null(project);
        // A project file that doesn't exist yields false rather than an exception.
        Assert.False(sample.CodeGen.DoesProjectExistInSolution(sample.Dte, sample.File("CSharp/Missing.csproj"), out project));
    }

    [Fact]
    public void AProjectInAnUnknownLanguageIsRefused()
    {
        using Sample sample = new Sample();
        EnvDTE.Project project;
        // The .fsproj extension matches no supported language, so the call throws instead of
        // answering.
        VSException e = Assert.Throws<VSException>(() => sample.CodeGen.DoesProjectExistInSolution(sample.Dte, sample.File("Other/Notes.fsproj"), out project));
        Assert.Equal(VSErrorType.VSInvalidProjectLanguageError, e.ErrorCode);
    }

    [Fact]
    public void CheckDTEProjectsTellsAnEmptySolutionFromOneWithAndWithoutTheProject()
    {
        bool emptyDTE;
        bool projectDTE;
        EnvDTE.Project project = null;
        // Sample(false) gives a solution with no projects, which CheckDTEProjects reports through
        // emptyDTE.
        using (Sample sample = new Sample(false))
        {
            sample.CodeGen.CheckDTEProjects(sample.Dte, sample.File("CSharp/Calc.csproj"), out emptyDTE, out projectDTE, ref project);
            Assert.True(emptyDTE);
            Assert.False(projectDTE);
        }
        using (Sample sample = new Sample())
        {
            sample.CodeGen.CheckDTEProjects(sample.Dte, sample.File("CSharp/Calc.csproj"), out emptyDTE, out projectDTE, ref project);
            Assert.False(emptyDTE);
            Assert.True(projectDTE);
            Assert.Equal("Calc", project.Name);

            // project is passed by ref, so it is cleared first; otherwise the Calc project from
            // the call above could hide a miss.
            project = null;
            sample.CodeGen.CheckDTEProjects(sample.Dte, sample.File("VB/Shapes.vbproj"), out emptyDTE, out projectDTE, ref project);
            Assert.False(emptyDTE);
            Assert.False(projectDTE);
            Assert.Null(project);
        }
    }

    [Fact]
    public void AddProjectToSolutionAddsAProjectFileAndRefusesOneThatIsNotOrIsMissing()
    {
        using Sample sample = new Sample();
        EnvDTE.Project project = sample.CodeGen.AddProjectToSolution(sample.Dte, sample.File("VB/Shapes.vbproj"));
        Assert.Equal("Shapes", project.Name);
        // The default solution holds two projects, so adding Shapes makes three.
        Assert.Equal(3, sample.Dte.Solution.Projects.Count);
        Assert.True(sample.CodeGen.DoesProjectExistInSolution(sample.Dte, sample.File("VB/Shapes.vbproj"), out project));

        // A file that isn't a usable project and a file that is absent are refused with different
        // error codes.
        VSException e = Assert.Throws<VSException>(() => sample.CodeGen.AddProjectToSolution(sample.Dte, sample.File("Other/Broken.csproj")));
        Assert.Equal(VSErrorType.VSCouldNotAddProjectError, e.ErrorCode);
        e = Assert.Throws<VSException>(() => sample.CodeGen.AddProjectToSolution(sample.Dte, sample.File("Other/Missing.csproj")));
        Assert.Equal(VSErrorType.VSProjectNotFoundError, e.ErrorCode);
    }

    [Fact]
    public void DoesSourceExistInProjectLooksInTheProjectOnly()
    {
        using Sample sample = new Sample();
        EnvDTE.Project project = sample.Project("CSharp/Calc.csproj");
        EnvDTE.ProjectItem source;
        Assert.True(sample.CodeGen.DoesSourceExistInProject(sample.Dte, project, sample.File("CSharp/Util.cs"), out source));
        Assert.Equal("Util.cs", source.Name);
        // Extra.cs is a sample file outside Calc's items, so the lookup returns false.
        Assert.False(sample.CodeGen.DoesSourceExistInProject(sample.Dte, project, sample.File("CSharp/Extra.cs"), out source));
        // Only the given project is searched, so Calc.cs isn't found through Shapes.
        Assert.False(sample.CodeGen.DoesSourceExistInProject(sample.Dte, sample.Project("VB/Shapes.vbproj"), sample.File("CSharp/Calc.cs"), out source));
        // A source path with no file behind it throws, unlike a missing project, which returns
        // false.
        VSException e = Assert.Throws<VSException>(() => sample.CodeGen.DoesSourceExistInProject(sample.Dte, project, sample.File("CSharp/Missing.cs"), out source));
        Assert.Equal(VSErrorType.VSSourceNotFoundError, e.ErrorCode);
    }

    [Fact]
    public void AddSourceToProjectAddsAFileOnce()
    {
        using Sample sample = new Sample();
        EnvDTE.Project project = sample.Project("CSharp/Calc.csproj");
        EnvDTE.ProjectItem source = sample.CodeGen.AddSourceToProject(sample.Dte, project, sample.File("CSharp/Extra.cs"));
        // ProjectItem file names are indexed from 1 in the DTE model.
        Assert.Equal(sample.File("CSharp/Extra.cs"), source.get_FileNames(1));
        Assert.True(sample.CodeGen.DoesSourceExistInProject(sample.Dte, project, sample.File("CSharp/Extra.cs"), out source));

        // Adding the same source a second time is refused.
        VSException twice = Assert.Throws<VSException>(() => sample.CodeGen.AddSourceToProject(sample.Dte, project, sample.File("CSharp/Extra.cs")));
        Assert.Equal(VSErrorType.VSCouldNotAddSourceError, twice.ErrorCode);
        VSException missing = Assert.Throws<VSException>(() => sample.CodeGen.AddSourceToProject(sample.Dte, project, sample.File("CSharp/Missing.cs")));
        Assert.Equal(VSErrorType.VSSourceNotFoundError, missing.ErrorCode);
    }

    /// <summary>
    /// The finalizer sets a static flag, so the test can see that a collection ran pending
    /// finalizers.
    /// </summary>
    private class Finalized
    {
        public static bool Done;

        ~Finalized()
        {
            Done = true;
        }
    }

    [Fact]
    public void ForceGarbageCollectionRunsTheFinalizers()
    {
        // The flag is static and outlives earlier runs, so it is reset first.
        Finalized.Done = false;
        // The object is made inside a lambda, so no local in this method keeps it reachable.
        new Action(() => new Finalized())();
        // Done is only set if this call both collects the object and waits for its finalizer.
        new CodeGenImpl().ForceGarbageCollection();
        Assert.True(Finalized.Done);
    }

    [Fact]
    public void OpeningFromAPreviousVersionNeedsVisualStudiosSolutionService()
    {
        using Sample sample = new Sample();
        // With the sample DTE, opening a solution or a project from a previous version reports
        // false.
        Assert.False(sample.CodeGen.OpenSolutionFromPreviousVersion(sample.Dte, sample.File("Sample.sln")));
        Assert.False(sample.CodeGen.OpenProjectFromPreviousVersion(sample.Dte, sample.File("CSharp/Calc.csproj")));
    }
}
