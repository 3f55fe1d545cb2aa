using System.Runtime.InteropServices;

namespace NationalInstruments.Internal.VSCodeGeneration
{
	//=====================================================================================
	// InsertFunctionOption enumeration
	//-------------------------------------------------------------------------------------
	/// <summary>Where CodeGenerator.Insert puts the function it is given.</summary>
	//=====================================================================================
	[Guid("D28FFDEF-CFA6-4400-A06C-C0733C9AA03F")]
	public enum InsertFunctionOption
	{
		/// <summary>Adds a new function; fails if one with the same prototype exists.</summary>
		InsertNewFunction,
		/// <summary>Replaces the function with the same prototype.</summary>
		InsertReplace,
		/// <summary>Adds a function with a new name above the function with the same prototype.</summary>
		InsertAbove,
		/// <summary>Adds a function with a new name below the function with the same prototype.</summary>
		InsertBelow,
		/// <summary>Adds a new function at the end of the class or file.</summary>
		AddAtEnd
	}
}
