using System;
using System.Runtime.InteropServices;
using System.IO;

namespace NationalInstruments.Internal.VSCodeGeneration
{
	//=====================================================================================
	// Languages class
	//-------------------------------------------------------------------------------------
	/// <summary>This class handles the supported languages.</summary>
	//=====================================================================================
	[ClassInterface(ClassInterfaceType.None)]
	public class Languages
	{
		#region "Public static methods."

		/// <summary>Retrieves the project programming language of the file identified by the project file specified</summary>
		/// <param name="projectFile">[input]: The path and name of the project file</param>
		public static FunctionLanguage GetProjectLanguage(string projectFile)
		{
			// Only the final extension counts, compared without regard to case, so "App.CSPROJ"
			// maps to C#.
			string extension = Path.GetExtension(projectFile);

			if (String.Equals(extension, StringConstants.CSProjectExtension, StringComparison.OrdinalIgnoreCase))
				return FunctionLanguage.LanguageCSharp;

			// Both the older and the newer C++ project extensions map to the same language.
			if (String.Equals(extension, StringConstants.VCProjectExtension, StringComparison.OrdinalIgnoreCase) ||
				String.Equals(extension, StringConstants.VCXProjectExtension, StringComparison.OrdinalIgnoreCase))
				return FunctionLanguage.LanguageVC;

			if (String.Equals(extension, StringConstants.VBProjectExtension, StringComparison.OrdinalIgnoreCase))
				return FunctionLanguage.LanguageVB;

			// Any other extension, or a path with none, falls through to LanguageNone.
			return FunctionLanguage.LanguageNone;
		}

		/// <summary>Retrieves the source programming language of the file identified by the source file specified</summary>
		/// <param name="sourceFile">[input]: The path and name of the source file</param>
		public static FunctionLanguage GetSourceLanguage(string sourceFile)
		{
			// Only ".cpp" maps to C++; header files and other C++ extensions return LanguageNone.
			string extension = Path.GetExtension(sourceFile);

			if (String.Equals(extension, StringConstants.CSSourceExtension, StringComparison.OrdinalIgnoreCase))
				return FunctionLanguage.LanguageCSharp;

			if (String.Equals(extension, StringConstants.VCSourceExtension, StringComparison.OrdinalIgnoreCase))
				return FunctionLanguage.LanguageVC;

			if (String.Equals(extension, StringConstants.VBSourceExtension, StringComparison.OrdinalIgnoreCase))
				return FunctionLanguage.LanguageVB;

			return FunctionLanguage.LanguageNone;
		}

		/// <summary>Converts a programming language value to a string, for use in error messages etc.</summary>
		/// <param name="language">[input]: The type of programming language.</param>
		public static string GetLanguageString(FunctionLanguage language)
		{
			// LanguageNone and any other value produce the unknown-language text, which reads
			// naturally inside an error sentence.
			if (language == FunctionLanguage.LanguageCSharp)
				return StringConstants.CSLanguageName;
			if (language == FunctionLanguage.LanguageVC)
				return StringConstants.VCLanguageName;
			if (language == FunctionLanguage.LanguageVB)
				return StringConstants.VBLanguageName;
			else
				return StringConstants.UnknownLanguageName;
		}
		#endregion
	}
}
