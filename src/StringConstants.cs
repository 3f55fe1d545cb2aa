using System;
using System.Text.RegularExpressions;
using System.Runtime.InteropServices;

namespace NationalInstruments.Internal.VSCodeGeneration
{
	//=====================================================================================
	// StringConstants class
	//-------------------------------------------------------------------------------------
	/// <summary>  This class handles the declaring of string constants across the assembly </summary>
	//=====================================================================================
	[ClassInterface(ClassInterfaceType.None)]
	public abstract class StringConstants
	{
		#region "General string constants."

		public const string OpenParen = "(";
		public const string CloseParen = ")";
		public const string OpenBrace = "{";
		public const string CloseBrace = "}";
		public const string OpenBracket = "[";
		public const string CloseBracket = "]";
		public const string Space = " ";
		public const string Comma = ",";
		/// <summary>
		/// The Windows line ending used for text inserted into the editor; SingleNewLine is the
		/// bare form.
		/// </summary>
		public const string NewLine = "\r\n";
		public const string SingleNewLine = "\n";
		public const string Dot = ".";
		public const string Equal = "=";
		public const string Quote = "\"";
		public const string ForwardSlash = "/";
		public const string BackSlash = @"\";
		public const string SemiColon = ";";
		public const string Asterisk = "*";		// Multiply operator in most languages
		public const string ParamSeparator = ", ";
		
		public const string CSParamsParamModifier = "params ";
		public const string CSOutParamModifier = "out ";
		public const string CSRefParamModifier = "ref ";
		public const string CSPublicAccessModifier = "public";
		public const string CSStringType = "String";

		public const string VCQualifier = "::";
		public const string VCStructPrefix = "struct ";
		public const string VCEnumPrefix = "enum ";
		public const string VCClassPrefix = "class ";
		public const string VCCommentStart = "//";
		public const string VCInt = "int";
		public const string VCLong = "long";

		public const string VBByValParamModifier = "ByVal ";
		public const string VBByRefParamModifier = "ByRef ";
		public const string VBParamArrayParamModifier = "ParamArray ";
		public const string VBOptionalParamModifier = "Optional ";
		public const string VBArgumentAs = "As ";
		public const string VBVoidType = "Void";
		public const string VBPublic = "Public";
		public const string VBEndFunction = "End Function";
		public const string VBEndSub = "End Sub";
		public const string VBCommentStart = "'";
		public const string VBFunction = "Function";
		public const string VBSub = "Sub";

		public const string Using = "using ";
		public const string VBImports = "Imports ";

		public const string VBOverloadsMethodModifier = "Overloads";
		public const string VBOverridesMethodModifier = "Overrides";
		public const string VBOverridableMethodModifier = "Overridable";
		public const string VBNotOverridableMethodModifier = "NotOverridable";
		public const string VBShadowsMethodModifier = "Shadows";
		public const string VBSharedMethodModifier = "Shared";

		public const string CSAbstractMethodModifier = "abstract";
		public const string CSExternMethodModifier = "extern";
		public const string CSOverrideMethodModifier = "override";
		public const string CSStaticMethodModifier = "static";
		public const string CSVirtualMethodModifier = "virtual";

		public const string Import = "#import ";
		public const string DllExport = "__declspec(dllexport) ";
		public const string Static = "static ";
		public const string VCNiNamespace = "NI";
		public const string Include = "#include ";

		public const string CSProjectExtension = ".csproj";
		public const string VCProjectExtension = ".vcproj";
		public const string VCXProjectExtension = ".vcxproj";
		public const string VBProjectExtension = ".vbproj";
		public const string CSSourceExtension = ".cs";
		public const string VCSourceExtension = ".cpp";
		public const string VBSourceExtension = ".vb";
		public const string CSLanguageName = "C#";
		public const string VCLanguageName = "C++";
		public const string VBLanguageName = "Visual Basic";
		public const string UnknownLanguageName = "an unknown language";

		public const string DTETextDocument = "TextDocument";
		public const string DTENewProject = "File.NewProject";
		/// <summary>
		/// Start of names made for new generated functions.
		/// </summary>
		public const string TSGeneratedFunctionPrefix = "TestStandGeneratedFunction";
		public const string TempProjectPrefix = "TSProject";

		/// <summary>
		/// Standard numeric format giving at least two digits, so 5 becomes "05".
		/// </summary>
		public const string DoubleDigitFormat = "D2";

		public const string ProjectTemplateSubDir = "ProjectTemplates";
		public const string VCTempProjectName = "VCProjectTemplate.vcproj";
		public const string VCXTempProjectName = "VCProjectTemplate.vcxproj";
		public const string CSTempProjectName = "CSProjectTemplate.csproj";
		public const string VBTempProjectName = "VBProjectTemplate.vbproj";
		public const string VCTempProjDirectoryName = "VC";
		public const string CSTempProjDirectoryName = "CSharp";
		public const string VBTempProjDirectoryName = "VB";
		public const string Expected = "Expected ";
		public const string Found = ", but found ";


		#endregion

		#region "Public string methods."

		/// <summary>Removes all the white space from the text</summary>
		/// <param name="text">[input]: The text to be processed.</param>
		/// <returns>The processed text with all white space removed.</returns>
		public static string RemoveWhitespace(string text)
		{
			// Removes every run of whitespace, line breaks included, so "int  a (x)" becomes
			// "inta(x)"; use it only for comparison, never for code that is written back.
			return Regex.Replace(text, "\\s+", string.Empty);	
		}

		/// <summary>Removes all the comments and white space from the text</summary>
		/// <param name="text">[input]: The text to be processed.</param>
		/// <param name="language">[input]: The projected language of the text to allow for different techniques based on the language.</param>
		/// <returns>The processed text with all comments and white space removed.</returns>
		public static string RemoveCommentsAndWhitespace(String text, FunctionLanguage language)
		{
			// Comments go first, while the line breaks that end them are still there; stripping
			// whitespace first would join the lines and a "//" would erase everything after it.
			return RemoveWhitespace(RemoveComments(text, language));
		}

		/// <summary>Removes all the comments from the text</summary>
		/// <param name="text">[input]: The text to be processed.</param>
		/// <param name="language">[input]: The projected language of the text to allow for different techniques based on the language.</param>
		/// <returns>The processed text with all comments removed.</returns>
		public static string RemoveComments(String text, FunctionLanguage language)
		{
			// Drops from "//" to the end of the line, also inside string literals; block comments
			// are left in place. Other languages return the text unchanged.
			if (language == FunctionLanguage.LanguageCSharp || language == FunctionLanguage.LanguageVC)
				text = Regex.Replace(text, "\\/\\/.*", string.Empty);
			else if (language == FunctionLanguage.LanguageVB)
				text = Regex.Replace(text, "\\'.*", string.Empty);

			return text;
		}

		/// <summary>Removes all the extra white space in the text leaving only a single space between tokens</summary>
		/// <param name="text">[input]: The text to be processed.</param>
		/// <returns>The processed string with single space between text tokens.</returns>
		public static string RemoveExtraWhitespace(string text)
		{
			// Collapses each whitespace run to one space and trims the ends, so "  int\t a  "
			// becomes "int a".
			return Regex.Replace(text, "\\s+", " ").Trim();
		}
		#endregion
	}
}
