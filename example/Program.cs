// The sequencing application's part and no more: it builds the descriptors and calls CodeGenImpl, with
// the Visual Studio stand-in as Visual Studio. One job a run; it prints what the job returned.
using System;
using System.IO;
using NationalInstruments.Internal.VSCodeGeneration;

public static class Program
{
    /// <summary>
    /// Printed to standard error, with exit code 2, both when no job is given and when Run finds no
    /// case for the job name with that many arguments.
    /// </summary>
    private const string Usage =
        "usage: dotnet run --project example -- [--solution FILE.sln] JOB ARGS...\n" +
        "  read-template TEMPLATE TEMPDIR\n" +
        "  insert   TEMPLATE PROJECT SOURCE CLASS FUNCTION [new|replace|above|below|end] [NEWNAME]\n" +
        "  goto     TEMPLATE PROJECT SOURCE CLASS FUNCTION\n" +
        "  exists   TEMPLATE PROJECT CLASS FUNCTION\n" +
        "  new-name TEMPLATE PROJECT CLASS FUNCTION\n" +
        "  wizard | gc\n" +
        "  project-exists PROJECT | check-projects PROJECT | add-project PROJECT\n" +
        "  source-exists PROJECT SOURCE | add-source PROJECT SOURCE\n" +
        "  open-solution-prev SOLUTION | open-project-prev PROJECT";

    public static int Main(string[] args)
    {
        string solution = null;
        // --solution is recognised only as the first two arguments; they are cut off so that
        // args[0] is always the job name below.
        if (args.Length >= 2 && args[0] == "--solution")
        {
            solution = args[1];
            args = args[2..];
        }
        if (args.Length == 0)
        {
            Console.Error.WriteLine(Usage);
            return 2;
        }
        EnvDTE._DTE dte = VisualStudioStandIn.DTE.Start(solution);
        CodeGenImpl codeGen = new CodeGenImpl();
        // Only VSException becomes a printed message with exit code 1; any other exception leaves
        // Main unhandled, such as the ArgumentException from GetOption for an unknown insert word.
        try
        {
            return Run(codeGen, dte, args[0], args[1..]);
        }
        catch (VSException e)
        {
            Console.WriteLine(e.Message);
            return 1;
        }
    }

    private static int Run(CodeGenImpl codeGen, EnvDTE._DTE dte, string job, string[] a)
    {
        EnvDTE.Project project = null;
        EnvDTE.ProjectItem source;
        // The key joins the job name with the argument count, so "goto" with five arguments
        // becomes "goto/5". A wrong count falls to default, which is why the cases can index a[]
        // without range checks.
        switch (job + "/" + a.Length)
        {
            case "read-template/2":
                Print(codeGen.ReadCodeTemplate(dte, a[0], a[1]));
                return 0;
            case "insert/5":
            case "insert/6":
            case "insert/7":
            {
                // The command line gives CLASS before FUNCTION, but GetFunction takes the name
                // before the class, hence a[4] then a[3]; the template is read before the project
                // is touched.
                FunctionDescriptor function = GetFunction(codeGen, dte, a[0], a[4], a[3]);
                // GetProject and GetSource add the project to the solution, and the source to the
                // project, when missing, so insert and goto can change the solution as a side
                // effect.
                project = GetProject(codeGen, dte, a[1]);
                source = GetSource(codeGen, dte, project, a[2]);
                // With five arguments the option is InsertNewFunction; with fewer than seven,
                // NEWNAME is passed as an empty string.
                InsertFunctionOption option = a.Length > 5 ? GetOption(a[5]) : InsertFunctionOption.InsertNewFunction;
                codeGen.InsertFunction(dte, function, project, source, option, a.Length > 6 ? a[6] : string.Empty);
                Console.WriteLine("Inserted " + function.GetPrototype());
                PrintCaret(source);
                return 0;
            }
            case "goto/5":
            {
                FunctionDescriptor function = GetFunction(codeGen, dte, a[0], a[4], a[3]);
                project = GetProject(codeGen, dte, a[1]);
                source = GetSource(codeGen, dte, project, a[2]);
                // PrintCaret then reports where the editor caret ended up in the source after the
                // call.
                codeGen.GoToFunction(dte, function, project, source);
                PrintCaret(source);
                return 0;
            }
            case "exists/4":
            {
                FunctionDescriptor function = GetFunction(codeGen, dte, a[0], a[3], a[2]);
                // Unlike goto, exists never adds the source; the out source can come back null and
                // is printed only when set. GetProject can still add the project.
                bool exists = codeGen.DoesFunctionExist(dte, GetProject(codeGen, dte, a[1]), function, out source);
                Console.WriteLine(function.GetPrototype() + (exists ? " exists" : " does not exist") +
                    (source == null ? string.Empty : "; source: " + source.get_FileNames(1)));
                return 0;
            }
            case "new-name/4":
            {
                FunctionDescriptor function = GetFunction(codeGen, dte, a[0], a[3], a[2]);
                Console.WriteLine(codeGen.GenerateNewFunctionName(dte, GetProject(codeGen, dte, a[1]), function));
                return 0;
            }
            case "wizard/0":
                codeGen.LaunchNewProjectWizard(dte);
                return 0;
            case "gc/0":
                codeGen.ForceGarbageCollection();
                Console.WriteLine("Garbage collected");
                return 0;
            case "project-exists/1":
                // The path is made absolute first; FullName is read only when the lookup
                // succeeded, because project is used only on that branch.
                Console.WriteLine(codeGen.DoesProjectExistInSolution(dte, Path.GetFullPath(a[0]), out project) ?
                    "The solution has " + project.FullName : "The solution does not have " + a[0]);
                return 0;
            case "check-projects/1":
            {
                bool emptyDTE;
                bool projectDTE;
                // project enters as null through ref, so "none" is printed whenever
                // CheckDTEProjects leaves it unset.
                codeGen.CheckDTEProjects(dte, Path.GetFullPath(a[0]), out emptyDTE, out projectDTE, ref project);
                Console.WriteLine("emptyDTE: " + emptyDTE + ", projectDTE: " + projectDTE + ", project: " + (project == null ? "none" : project.FullName));
                return 0;
            }
            case "add-project/1":
                Console.WriteLine("Added " + codeGen.AddProjectToSolution(dte, Path.GetFullPath(a[0])).FullName);
                return 0;
            case "source-exists/2":
                // This can add the project to the solution before the source is looked up.
                project = GetProject(codeGen, dte, a[0]);
                Console.WriteLine(codeGen.DoesSourceExistInProject(dte, project, Path.GetFullPath(a[1]), out source) ?
                    project.Name + " has " + source.get_FileNames(1) : project.Name + " does not have " + a[1]);
                return 0;
            case "add-source/2":
                project = GetProject(codeGen, dte, a[0]);
                Console.WriteLine("Added " + codeGen.AddSourceToProject(dte, project, Path.GetFullPath(a[1])).get_FileNames(1) + " to " + project.Name);
                return 0;
            case "open-solution-prev/1":
                Console.WriteLine("Opened: " + codeGen.OpenSolutionFromPreviousVersion(dte, Path.GetFullPath(a[0])));
                return 0;
            case "open-project-prev/1":
                Console.WriteLine("Opened: " + codeGen.OpenProjectFromPreviousVersion(dte, Path.GetFullPath(a[0])));
                return 0;
            default:
                Console.Error.WriteLine(Usage);
                return 2;
        }
    }

    /// <summary>Reads the template and names the function to insert from it; CLASS "" is a free C function.</summary>
    private static FunctionDescriptor GetFunction(CodeGenImpl codeGen, EnvDTE._DTE dte, string template, string name, string className)
    {
        // The template path is made absolute and the system temp folder is used as the temp
        // directory; the read-template job instead passes both of its arguments as typed.
        return new FunctionDescriptor(codeGen.ReadCodeTemplate(dte, Path.GetFullPath(template), Path.GetTempPath()), name, className);
    }

    /// <summary>The project in the solution, added to it when it is not there yet.</summary>
    private static EnvDTE.Project GetProject(CodeGenImpl codeGen, EnvDTE._DTE dte, string projectFile)
    {
        EnvDTE.Project project;
        // The project file is made absolute before both the lookup and the add, so relative and
        // absolute spellings reach CodeGenImpl in one form.
        projectFile = Path.GetFullPath(projectFile);
        if (!codeGen.DoesProjectExistInSolution(dte, projectFile, out project))
            project = codeGen.AddProjectToSolution(dte, projectFile);
        return project;
    }

    /// <summary>The source in the project, added to it when it is not there yet.</summary>
    private static EnvDTE.ProjectItem GetSource(CodeGenImpl codeGen, EnvDTE._DTE dte, EnvDTE.Project project, string sourceFile)
    {
        EnvDTE.ProjectItem source;
        // The source path is made absolute for the same reason, before both the lookup and the
        // add.
        sourceFile = Path.GetFullPath(sourceFile);
        if (!codeGen.DoesSourceExistInProject(dte, project, sourceFile, out source))
            source = codeGen.AddSourceToProject(dte, project, sourceFile);
        return source;
    }

    /// <summary>
    /// Maps the insert word from the command line to InsertFunctionOption; an unknown word throws
    /// ArgumentException, which Main does not catch.
    /// </summary>
    private static InsertFunctionOption GetOption(string option)
    {
        switch (option)
        {
            case "new": return InsertFunctionOption.InsertNewFunction;
            case "replace": return InsertFunctionOption.InsertReplace;
            case "above": return InsertFunctionOption.InsertAbove;
            case "below": return InsertFunctionOption.InsertBelow;
            case "end": return InsertFunctionOption.AddAtEnd;
            default: throw new ArgumentException("unknown insert option " + option);
        }
    }

    /// <summary>
    /// Writes the template's language, return value, modifiers, parameters, using, include and
    /// import statements, and body. Each parameter line shows its modifier, name and type, and adds
    /// " = value" only when DefaultValue differs from the empty string.
    /// </summary>
    private static void Print(TemplateDescriptor template)
    {
        Console.WriteLine("Language: " + template.Language);
        Console.WriteLine("Returns: " + template.ReturnValueString + (template.IsReturnValueArray ? " (array)" : string.Empty) +
            (template.IsVBSub ? " (Sub)" : string.Empty));
        Console.WriteLine("Modifiers: " + template.Modifiers);
        foreach (FunctionParameter parameter in template.Parameters)
            Console.WriteLine("Parameter: " + parameter.Modifier + parameter.Name + ": " + parameter.VCTypeString +
                (parameter.IsArray ? " (array)" : string.Empty) + (parameter.DefaultValue == string.Empty ? string.Empty : " = " + parameter.DefaultValue));
        foreach (UsingStatement statement in template.UsingStatements)
            Console.WriteLine("Using: " + statement.Text);
        foreach (IncludeStatement statement in template.IncludeStatements)
            Console.WriteLine("Include: " + statement.Text);
        foreach (ImportStatement statement in template.ImportStatements)
            Console.WriteLine("Import: " + statement.FullText);
        Console.WriteLine("Body: {" + template.Body + "}");
    }

    /// <summary>Where the caret of the source's document is.</summary>
    private static void PrintCaret(EnvDTE.ProjectItem source)
    {
        // In EnvDTE the "TextDocument" object of a document gives the text view. ActivePoint is
        // the caret end of the selection, and its Line and LineCharOffset are both counted from 1.
        EnvDTE.TextPoint caret = ((EnvDTE.TextDocument)source.Document.Object("TextDocument")).Selection.ActivePoint;
        // In EnvDTE, FileNames takes an index that starts at 1, so 1 names the item's first file.
        Console.WriteLine("Caret: " + source.get_FileNames(1) + ", line " + caret.Line + ", column " + caret.LineCharOffset);
    }
}
