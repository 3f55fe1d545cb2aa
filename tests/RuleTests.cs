/*
 * Checks the helper rules that run without Visual Studio. These cover MakeCall's retry of rejected
 * COM calls, and the mapping of file extensions to languages. They also cover the stripping of
 * comments, whitespace and C++ type keywords, the splitting of #import text, equality of
 * statements, parameters and their collections, and how prototypes are written per language.
 */
using System;
using System.Runtime.InteropServices;
using NationalInstruments.Internal.VSCodeGeneration;
using Xunit;

// The rules that the jobs rest on and that need no Visual Studio.
public class RuleTests
{
    [Fact]
    public void MakeCallRetriesCallsThatVisualStudioRejects()
    {
        int calls = 0;
        // The first two calls fail with the two HRESULTs MakeCall retries, and the third returns
        // normally, so the action runs exactly three times.
        AsynchronousCall.MakeCall(() =>
        {
            calls++;
            if (calls == 1) throw new COMException("rejected", unchecked((int)0x80010001));
            if (calls == 2) throw new COMException("unexpected", unchecked((int)0x8001ffff));
        });
        Assert.Equal(3, calls);
    }

    [Fact]
    public void MakeCallPassesOtherFailuresOnAtOnce()
    {
        int calls = 0;
        // A COM error with another HRESULT and a non-COM exception each escape after one call,
        // which makes two calls in total.
        Assert.Throws<COMException>(() => AsynchronousCall.MakeCall(() => { calls++; throw new COMException("failed", unchecked((int)0x80004005)); }));
        Assert.Throws<InvalidOperationException>(() => AsynchronousCall.MakeCall(() => { calls++; throw new InvalidOperationException(); }));
        Assert.Equal(2, calls);
    }

    [Fact]
    public void LanguagesFollowTheLastExtensionInAnyCase()
    {
        Assert.Equal(FunctionLanguage.LanguageCSharp, Languages.GetProjectLanguage(@"C:\p\App.CSPROJ"));
        Assert.Equal(FunctionLanguage.LanguageVC, Languages.GetProjectLanguage("a.vcproj"));
        Assert.Equal(FunctionLanguage.LanguageVC, Languages.GetProjectLanguage("a.vcxproj"));
        Assert.Equal(FunctionLanguage.LanguageVB, Languages.GetProjectLanguage("a.vbproj"));
        // Only the last extension counts, so a .user file after .csproj has no language.
        Assert.Equal(FunctionLanguage.LanguageNone, Languages.GetProjectLanguage("a.csproj.user"));
        Assert.Equal(FunctionLanguage.LanguageVC, Languages.GetSourceLanguage("a.Cpp"));
        // A header has no source language of its own.
        Assert.Equal(FunctionLanguage.LanguageNone, Languages.GetSourceLanguage("a.h"));
        Assert.Equal(FunctionLanguage.LanguageVB, Languages.GetSourceLanguage("a.vb"));
        // LanguageC has no name of its own in this mapping.
        Assert.Equal("an unknown language", Languages.GetLanguageString(FunctionLanguage.LanguageC));
    }

    [Fact]
    public void TextRulesDropCommentsBeforeWhitespace()
    {
        // The line comment is cut up to the newline before whitespace is removed. Otherwise "int
        // b;" would be swallowed by the comment.
        Assert.Equal("inta(x);intb;", StringConstants.RemoveCommentsAndWhitespace("int  a (x); // note\n int b;", FunctionLanguage.LanguageCSharp));
        Assert.Equal("DimaAsInteger", StringConstants.RemoveCommentsAndWhitespace("Dim a As Integer ' note", FunctionLanguage.LanguageVB));
        // With no language, no comment syntax is known and the slashes stay.
        Assert.Equal("a//b", StringConstants.RemoveCommentsAndWhitespace("a // b", FunctionLanguage.LanguageNone));
        // Runs of spaces and tabs become one space, and the ends are trimmed.
        Assert.Equal("int a", StringConstants.RemoveExtraWhitespace("  int\t a  "));
    }

    [Fact]
    public void CppTypePrefixesAreDroppedFromTheTypeString()
    {
        FunctionParameter parameter = new FunctionParameter("p", "struct Foo *");
        // Only TypeString drops the struct keyword; VCTypeString keeps the text as given.
        Assert.Equal("Foo *", parameter.TypeString);
        Assert.Equal("struct Foo *", parameter.VCTypeString);
        Assert.Equal("const Color", new FunctionParameter("c", "const enum Color").TypeString);
        // The keyword must be a whole word, so "structure" stays as it is.
        Assert.Equal("structure", new FunctionParameter("s", "structure").TypeString);
        // The keyword is also dropped after a const, and a namespace-qualified name keeps its
        // qualifier.
        Assert.Equal("geo::Point const *", new FunctionParameter("p", "struct geo::Point const *").TypeString);
    }

    [Fact]
    public void ImportStatementsSplitFileFromAttributesAndCompareWithoutComments()
    {
        ImportStatement import = new ImportStatement("\"msxml6.dll\" named_guids // xml");
        // The file part and the attributes each keep one trailing space, and the trailing comment
        // is dropped.
        Assert.Equal("\"msxml6.dll\" ", import.ImportFile);
        Assert.Equal("named_guids ", import.Attributes);
        // Equality ignores the comment but tells quoted from angle-bracketed files.
        Assert.True(import == new ImportStatement("\"msxml6.dll\" named_guids "));
        Assert.False(import == new ImportStatement("<msxml6.dll> named_guids "));
        Assert.Equal("<a.tlb>", new ImportStatement("<a.tlb>").Attributes);
    }

    [Fact]
    public void StatementsAndParametersCompareByValueWithNullsAndOtherTypes()
    {
        UsingStatement usingStatement = new UsingStatement("System");
        Assert.False(usingStatement.Equals(null));
        Assert.False(usingStatement.Equals("System"));
        Assert.False(usingStatement == null);
        Assert.True(new UsingStatements() != null);
        // Collections of different statement kinds are never equal, even when both are empty.
        Assert.False(new UsingStatements().Equals(new IncludeStatements()));
        UsingStatements withNull = new UsingStatements();
        withNull.Add(null);
        // A null entry compares unequal to a real statement instead of throwing.
        Assert.False(withNull == new UsingStatements(new System.Collections.ArrayList { usingStatement }));

        FunctionParameter parameter = new FunctionParameter("a", "int");
        Assert.False(parameter.Equals(null));
        Assert.False(parameter == null);
        FunctionParameters one = new FunctionParameters();
        one.Add(parameter);
        FunctionParameters two = new FunctionParameters(one);
        two.Add(new FunctionParameter("b", "int"));
        Assert.False(one == two);
        // Comparison is checked both ways, so a longer right or left side alone makes the
        // collections unequal.
        Assert.False(two == one);
        ImportStatements imports = new ImportStatements();
        imports.Add(new ImportStatement("<a.tlb>"));
        Assert.False(new ImportStatements() == imports);
        Assert.False(imports == new ImportStatements());
    }

    [Fact]
    public void PrototypeNamesTypesOnlyAndQualifiesByLanguage()
    {
        TemplateDescriptor template = new TemplateDescriptor();
        template.ReturnValueString = " int ";
        template.Parameters.Add(new FunctionParameter("a", "int"));
        template.Parameters.Add(new FunctionParameter("b", "class Foo*"));
        template.Language = FunctionLanguage.LanguageVC;
        // Parameter names and the class keyword are dropped, and the padded return type is
        // trimmed. C++ qualifies with "::", C# with ".", and an empty class name gives no
        // qualifier.
        Assert.Equal("int A::F(int, Foo*)", new FunctionDescriptor(template, "F", "A").GetPrototype());
        template.Language = FunctionLanguage.LanguageCSharp;
        Assert.Equal("int A.F(int, Foo*)", new FunctionDescriptor(template, "F", "A").GetPrototype());
        Assert.Equal("int F(int, Foo*)", new FunctionDescriptor(template, "F", "").GetPrototype());
    }
}
