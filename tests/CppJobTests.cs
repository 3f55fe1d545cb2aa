/*
 * Runs the shared function-job tests on a native C++ project in two setups. One inserts exported
 * free functions into a source file, with includes and an import. The other defines members of
 * class Counter in its .cpp and declares them in Counter.h. Each setup adds a check of what
 * ReadCodeTemplate extracts from its template.
 */
using NationalInstruments.Internal.VSCodeGeneration;
using Xunit;

/// <summary>Free C functions of a C++ project: written as exported text at file level.</summary>
public class CppFunctionJobTests : FunctionJobTests
{
    protected override string TemplateFile => "templates/Sum.cpp";
    protected override string ProjectFile => "VC/Native.vcxproj";
    protected override string SourceFile => "VC/Native.cpp";
    /// <summary>
    /// An empty class name makes the prototype unqualified, so the function is written at file
    /// level.
    /// </summary>
    protected override string ClassName => "";
    protected override string ExistingName => "Total";
    protected override string ExistingBodyLine => "return count;";
    protected override string BodyLine => "int total = 0;";
    /// <summary>
    /// All four preprocessor lines must appear together in this order, including the #import with
    /// its attribute.
    /// </summary>
    protected override string[] Statements => new[] { "#include <stdlib.h>\r\n#include \"helpers.h\"\r\n#import \"msxml6.dll\" named_guids\r\n#include <stdio.h>\r\n" };

    protected override string Signature(string name)
    {
        return "__declspec(dllexport) int " + name + "(int count, int * values)\r\n{\r\n";
    }

    [Fact]
    public void ReadCodeTemplateReadsAFreeFunctionWithItsIncludes()
    {
        using Sample sample = new Sample();
        TemplateDescriptor template = sample.CodeGen.ReadCodeTemplate(sample.Dte, sample.File(TemplateFile), sample.Root);
        Assert.Equal(FunctionLanguage.LanguageC, template.Language);
        Assert.Equal("int", template.ReturnValueString);
        // The C type keeps its space before the asterisk as written in the template.
        Assert.Equal("int *", template.Parameters[1].VCTypeString);
        Assert.Equal("values", template.Parameters[1].Name);
        // The body starts with the CRLF after the brace and, with the closing brace in column 0,
        // ends right after the last line's CRLF.
        Assert.Equal("\r\n\tint total = 0;\r\n\tfor (int i = 0; i < count; i++)\r\n\t\ttotal += values[i];\r\n\treturn total;\r\n", template.Body);
        Assert.Equal(new[] { "<stdlib.h>", "\"helpers.h\"" }, new[] { template.IncludeStatements[0].Text, template.IncludeStatements[1].Text });
        // Text after the imported file is kept apart as the import's attributes.
        Assert.Equal("named_guids", template.ImportStatements[0].Attributes);
    }
}

/// <summary>Members of a C++ class declared in a header and defined in the source.</summary>
public class CppMemberJobTests : FunctionJobTests
{
    protected override string TemplateFile => "templates/Twice.cpp";
    protected override string ProjectFile => "VC/Native.vcxproj";
    protected override string SourceFile => "VC/Counter.cpp";
    protected override string ClassName => "Counter";
    protected override string ExistingName => "Increment";
    protected override string ExistingBodyLine => "_count += value;";
    protected override string BodyLine => "return value * 2;";
    /// <summary>
    /// The declaration the insert adds ends up inside the class in the header, just before its
    /// closing brace, after the existing private field.
    /// </summary>
    protected override string[] Statements => new[] { "private:\r\n\tint _count;\r\npublic:\r\n\tstatic int Multiply(int value);\r\n};" };
    /// <summary>
    /// The declaration goes to the header, not to the source that gets the definition.
    /// </summary>
    protected override string StatementsFile => "VC/Counter.h";

    protected override string Signature(string name)
    {
        return "int Counter::" + name + "(int value)\r\n{\r\n";
    }

    [Fact]
    public void ReadCodeTemplateReadsAClassMember()
    {
        using Sample sample = new Sample();
        TemplateDescriptor template = sample.CodeGen.ReadCodeTemplate(sample.Dte, sample.File(TemplateFile), sample.Root);
        Assert.Equal(FunctionLanguage.LanguageVC, template.Language);
        Assert.Equal("static ", template.Modifiers);
        Assert.Equal("int", template.Parameters[0].VCTypeString);
        // The closing brace is indented one tab here, so the body ends with that tab.
        Assert.Equal("\r\n\t\t" + BodyLine + "\r\n\t", template.Body);
    }
}
