/*
 * Runs the shared function-job tests on a C# sample project with a static Multiply template and an
 * existing Power function in class Sample.Calc. It adds checks that reading a template yields its
 * modifiers, ref/out parameters, raw body and usings. It also checks the errors raised for a
 * missing class, a non-source file and a missing file.
 */
using System.IO;
using NationalInstruments.Internal.VSCodeGeneration;
using Xunit;

public class CSharpJobTests : FunctionJobTests
{
    protected override string TemplateFile => "templates/Multiply.cs";
    protected override string ProjectFile => "CSharp/Calc.csproj";
    protected override string SourceFile => "CSharp/Calc.cs";
    protected override string ClassName => "Sample.Calc";
    protected override string ExistingName => "Power";
    protected override string ExistingBodyLine => "text = \"power\";";
    protected override string BodyLine => "text = String.Format(\"{0}\", x * y);";
    /// <summary>
    /// Both usings sit in one string, so the insert must write them on adjacent lines in this
    /// order.
    /// </summary>
    protected override string[] Statements => new[] { "using System;\r\nusing System.Text;\r\n" };

    protected override string Signature(string name)
    {
        // Exact text with CRLF endings and an eight-space indent, so the test also fixes the
        // insert's layout.
        return "        public static double " + name + "(double x, ref double y, out string text)\r\n        {\r\n";
    }

    [Fact]
    public void ReadCodeTemplateReadsTheFunctionAndLeavesTheSolutionAsItWas()
    {
        using Sample sample = new Sample();
        TemplateDescriptor template = sample.CodeGen.ReadCodeTemplate(sample.Dte, sample.File(TemplateFile), sample.Root);
        Assert.Equal(FunctionLanguage.LanguageCSharp, template.Language);
        Assert.Equal("double", template.ReturnValueString);
        Assert.Equal("static ", template.Modifiers);
        Assert.Equal(new[] { "x", "y", "text" }, new[] { template.Parameters[0].Name, template.Parameters[1].Name, template.Parameters[2].Name });
        Assert.Equal(new[] { "", "ref ", "out " }, new[] { template.Parameters[0].Modifier, template.Parameters[1].Modifier, template.Parameters[2].Modifier });
        Assert.Equal("string", template.Parameters[2].TypeString);
        // The body is the raw text from just after the opening brace to the start of the closing
        // brace, keeping its CRLFs and the closing brace's indent.
        Assert.Equal("\r\n            " + BodyLine + "\r\n            return x * y;\r\n        ", template.Body);
        Assert.Equal(new[] { "System;", "System.Text;" }, new[] { template.UsingStatements[0].Text, template.UsingStatements[1].Text });
        // Reading a template must not leave an extra project in the solution or a TSProject
        // directory under the sample root.
        Assert.Equal(2, sample.Dte.Solution.Projects.Count);
        Assert.Empty(Directory.GetDirectories(sample.Root, "TSProject*"));
    }

    [Fact]
    public void InsertFunctionRefusesAMissingClass()
    {
        using Sample sample = new Sample();
        // The template reads fine, but the class named in the descriptor is absent from the
        // source, so only the class lookup can fail.
        FunctionDescriptor function = new FunctionDescriptor(sample.CodeGen.ReadCodeTemplate(sample.Dte, sample.File(TemplateFile), sample.Root), "Multiply", "Sample.Missing");
        EnvDTE.Project project = sample.Project(ProjectFile);
        VSException e = Assert.Throws<VSException>(() => sample.CodeGen.InsertFunction(sample.Dte, function, project, sample.Source(project, SourceFile), InsertFunctionOption.InsertNewFunction, ""));
        Assert.Equal(VSErrorType.VSClassNotFoundError, e.ErrorCode);
    }

    [Fact]
    public void ReadCodeTemplateRefusesAFileInAnotherLanguageOrMissing()
    {
        using Sample sample = new Sample();
        // The project file exists but is not a source language, while Missing.cs has a valid
        // extension but no file, which keeps the two errors apart.
        VSException language = Assert.Throws<VSException>(() => sample.CodeGen.ReadCodeTemplate(sample.Dte, sample.File("CSharp/Calc.csproj"), sample.Root));
        Assert.Equal(VSErrorType.VSInvalidFunctionLanguageError, language.ErrorCode);
        VSException missing = Assert.Throws<VSException>(() => sample.CodeGen.ReadCodeTemplate(sample.Dte, sample.File("templates/Missing.cs"), sample.Root));
        Assert.Equal(VSErrorType.VSSourceNotFoundError, missing.ErrorCode);
    }
}
