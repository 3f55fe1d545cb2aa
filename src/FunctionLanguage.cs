using System.Runtime.InteropServices;

namespace NationalInstruments.Internal.VSCodeGeneration
{
	//=====================================================================================
	// FunctionLanguage enumeration
	//-------------------------------------------------------------------------------------
	/// <summary>The programming language of a function or of the project that holds it.</summary>
	//=====================================================================================
	[Guid("113107D0-F5FD-4FAA-836D-D16E7524BF0B")]
	public enum FunctionLanguage
	{
		/// <summary>No language, or one that is not supported.</summary>
		LanguageNone,
		/// <summary>A free C function in a C++ project; its Class is empty.</summary>
		LanguageC,
		/// <summary>A member function of a C++ class.</summary>
		LanguageVC,
		LanguageCSharp,
		LanguageVB
	}
}
