/*
 * Defines the function-job tests that every language sample shares. Each test opens a fresh Sample
 * and builds a FunctionDescriptor by reading the template anew. It calls InsertFunction,
 * GoToFunction, DoesFunctionExist or GenerateNewFunctionName through CodeGen and then checks the
 * saved source text and the caret. Subclasses supply the file paths, the class, an existing
 * function with one of its body lines, and the exact signature and statement text the insert must
 * produce.
 */
using System;
using NationalInstruments.Internal.VSCodeGeneration;
using Xunit;

/// <summary>
/// The function jobs, through CodeGenImpl on the Visual Studio stand-in, as the caller runs them: it
/// reads the template and names the function to insert. Each language's class gives its sample.
/// </summary>
public abstract class FunctionJobTests
{
    protected abstract string TemplateFile { get; }
    protected abstract string ProjectFile { get; }
    protected abstract string SourceFile { get; }
    protected abstract string ClassName { get; }
    /// <summary>A function of the template's prototype that the source has.</summary>
    protected abstract string ExistingName { get; }
    /// <summary>
    /// A line only found in the existing function's body; its absence shows that a replace
    /// happened.
    /// </summary>
    protected abstract string ExistingBodyLine { get; }
    /// <summary>
    /// The template's first body line, where the caret is expected after an insert or jump.
    /// </summary>
    protected abstract string BodyLine { get; }
    /// <summary>The lines that the insert brings into a file: usings, Imports, #includes or a declaration.</summary>
    protected abstract string[] Statements { get; }
    /// <summary>
    /// Overridden where the statements land in another file, such as a C++ header.
    /// </summary>
    protected virtual string StatementsFile => SourceFile;

    /// <summary>How the inserted function's signature reads in the source.</summary>
    protected abstract string Signature(string name);

    protected FunctionDescriptor Function(Sample sample, string name)
    {
        // The template is read again for every descriptor, so each job starts from the file on
        // disk.
        return new FunctionDescriptor(sample.CodeGen.ReadCodeTemplate(sample.Dte, sample.File(TemplateFile), sample.Root), name, ClassName);
    }

    private void Insert(Sample sample, string name, InsertFunctionOption option, string newName = "")
    {
        EnvDTE.Project project = sample.Project(ProjectFile);
        // The new name is passed on unchanged; only the insert-below call in these tests sets one.
        sample.CodeGen.InsertFunction(sample.Dte, Function(sample, name), project, sample.Source(project, SourceFile), option, newName);
    }

    [Fact]
    public void InsertFunctionAddsTheFunctionAndPutsTheCaretInItsBody()
    {
        using Sample sample = new Sample();
        Insert(sample, "Multiply", InsertFunctionOption.InsertNewFunction);
        string text = sample.Text(SourceFile);
        Assert.Contains(Signature("Multiply"), text);
        foreach (string statement in Statements)
            Assert.Contains(statement, sample.Text(StatementsFile));
        // Sample.Position locates the body line after the given signature, so the caret must be in
        // the new function and not in another with the same body.
        Assert.Equal(Sample.Position(text, BodyLine, Signature("Multiply")), sample.Caret(sample.Source(sample.Project(ProjectFile), SourceFile)));
    }

    [Fact]
    public void InsertFunctionPutsFunctionsAboveAndBelowAndReplacesOne()
    {
        using Sample sample = new Sample();
        // Inserting above with no new name gives the clashing function the name ExistingName +
        // "1", as GenerateNewFunctionName would.
        Insert(sample, ExistingName, InsertFunctionOption.InsertAbove);
        Insert(sample, ExistingName, InsertFunctionOption.InsertBelow, "Below");
        string text = sample.Text(SourceFile);
        int above = text.IndexOf(Signature(ExistingName + "1"), StringComparison.Ordinal);
        int existing = text.IndexOf(Signature(ExistingName), StringComparison.Ordinal);
        // The range requires the new function to start strictly before the existing one.
        Assert.InRange(above, 0, existing - 1);
        Assert.InRange(text.IndexOf(Signature("Below"), StringComparison.Ordinal), existing + 1, text.Length);

        // The replace runs last, so it still finds the original function, which keeps its name
        // while its body is swapped for the template's.
        Insert(sample, ExistingName, InsertFunctionOption.InsertReplace);
        text = sample.Text(SourceFile);
        Assert.DoesNotContain(ExistingBodyLine, text);
        Assert.Equal(Sample.Position(text, BodyLine, Signature(ExistingName)), sample.Caret(sample.Source(sample.Project(ProjectFile), SourceFile)));
    }

    [Fact]
    public void GoToFunctionPutsTheCaretInTheFunctionsBody()
    {
        using Sample sample = new Sample();
        EnvDTE.Project project = sample.Project(ProjectFile);
        EnvDTE.ProjectItem source = sample.Source(project, SourceFile);
        sample.CodeGen.GoToFunction(sample.Dte, Function(sample, ExistingName), project, source);
        Assert.Equal(Sample.Position(sample.Text(SourceFile), ExistingBodyLine, Signature(ExistingName)), sample.Caret(source));
    }

    [Fact]
    public void DoesFunctionExistFindsAFunctionOfTheTemplatesPrototype()
    {
        using Sample sample = new Sample();
        EnvDTE.ProjectItem source;
        Assert.True(sample.CodeGen.DoesFunctionExist(sample.Dte, sample.Project(ProjectFile), Function(sample, ExistingName), out source));
        // The file of the found item is read with index 1, as the code-model file-name accessor
        // takes.
        Assert.Equal(sample.File(SourceFile), source.get_FileNames(1));
        Assert.False(sample.CodeGen.DoesFunctionExist(sample.Dte, sample.Project(ProjectFile), Function(sample, "Multiply"), out source));
    }

    [Fact]
    public void GenerateNewFunctionNameGivesTheFirstFreeNumberedName()
    {
        using Sample sample = new Sample();
        Assert.Equal(ExistingName + "1", sample.CodeGen.GenerateNewFunctionName(sample.Dte, sample.Project(ProjectFile), Function(sample, ExistingName)));
        // Numbering starts at 1 even when the bare name is free.
        Assert.Equal("Multiply1", sample.CodeGen.GenerateNewFunctionName(sample.Dte, sample.Project(ProjectFile), Function(sample, "Multiply")));
    }

    [Fact]
    public void InsertFunctionRefusesAnExistingFunctionAndReplacesNoMissingOne()
    {
        using Sample sample = new Sample();
        string text = sample.Text(SourceFile);
        VSException exists = Assert.Throws<VSException>(() => Insert(sample, ExistingName, InsertFunctionOption.InsertNewFunction));
        Assert.Equal(VSErrorType.VSFunctionAlreadyExistsError, exists.ErrorCode);
        VSException missing = Assert.Throws<VSException>(() => Insert(sample, "Multiply", InsertFunctionOption.InsertReplace));
        Assert.Equal(VSErrorType.VSFunctionNotFoundError, missing.ErrorCode);
        // Neither failed insert may change the source text.
        Assert.Equal(text, sample.Text(SourceFile));
    }
}
