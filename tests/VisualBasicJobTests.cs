/*
 * Runs the shared FunctionJobTests cases against Visual Basic, by overriding the template,
 * project, source and class they use and the lines they expect to find. It also adds two VB-only
 * tests: how a Function template is parsed, and how a Sub with an array parameter is written.
 */
using NationalInstruments.Internal.VSCodeGeneration;
using Xunit;

public class VisualBasicJobTests : FunctionJobTests
{
    protected override string TemplateFile => "templates/Scale.vb";
    protected override string ProjectFile => "VB/Shapes.vbproj";
    protected override string SourceFile => "VB/Shapes.vb";
    protected override string ClassName => "Sample.Shapes";
    /// <summary>
    /// The existing Resize divides, while the template body multiplies, so a replaced body can be
    /// told from the old one.
    /// </summary>
    protected override string ExistingName => "Resize";
    protected override string ExistingBodyLine => "Return value / factor";
    protected override string BodyLine => "Return value * factor";
    protected override string[] Statements => new[] { "Imports System\r\nImports System.Text\r\n" };

    protected override string Signature(string name)
    {
        // The expected declaration line, with eight spaces of indent and a CRLF ending.
        return "        Public Shared Function " + name + "(ByVal value As Double, Optional ByVal factor As Double = 2) As Double\r\n";
    }

    [Fact]
    public void ReadCodeTemplateReadsTheFunction()
    {
        using Sample sample = new Sample();
        TemplateDescriptor template = sample.CodeGen.ReadCodeTemplate(sample.Dte, sample.File(TemplateFile), sample.Root);
        Assert.Equal(FunctionLanguage.LanguageVB, template.Language);
        Assert.Equal("Double", template.ReturnValueString);
        // The template declares a Function, not a Sub.
        Assert.False(template.IsVBSub);
        // Modifier strings keep their trailing space, so they join straight onto the next word.
        Assert.Equal("Shared ", template.Modifiers);
        Assert.Equal("ByVal ", template.Parameters[0].Modifier);
        Assert.Equal("Optional ByVal ", template.Parameters[1].Modifier);
        Assert.Equal("2", template.Parameters[1].DefaultValue);
        // The body runs from the end of the signature line to the indent before End Function.
        Assert.Equal("\r\n        " + BodyLine + "\r\n    ", template.Body);
        Assert.Equal("System.Text", template.UsingStatements[0].Text);
    }

    [Fact]
    public void InsertFunctionWritesTheArrayParametersOfASub()
    {
        using Sample sample = new Sample();
        EnvDTE.Project project = sample.Project(ProjectFile);
        FunctionDescriptor fill = new FunctionDescriptor(sample.CodeGen.ReadCodeTemplate(sample.Dte, sample.File("templates/Fill.vb"), sample.Root), "Fill", ClassName);
        sample.CodeGen.InsertFunction(sample.Dte, fill, project, sample.Source(project, SourceFile), InsertFunctionOption.InsertNewFunction, "");
        // VB writes an array type with parentheses after the element type.
        Assert.Contains("Public Sub Fill(ByVal values As Integer())", sample.Text(SourceFile));
    }
}
