using System;
using System.Runtime.InteropServices;

namespace NationalInstruments.Internal.VSCodeGeneration
{
	//=====================================================================================
	// VSErrorType enumeration
	//-------------------------------------------------------------------------------------
	/// <summary>The errors that the code generation reports to its caller.</summary>
	//=====================================================================================
	[Guid("A97B7FCE-B802-4BF5-BFAB-C65F3212780B")]
	public enum VSErrorType
	{
		VSDTEIsNullError,
		VSProjectNotFoundError,
		VSCouldNotAddProjectError,
		VSSourceNotFoundError,
		VSCouldNotAddSourceError,
		VSInvalidProjectLanguageError,
		VSInvalidFunctionLanguageError,
		VSClassNotFoundError,
		VSFunctionNotFoundError,
		VSFunctionAlreadyExistsError,
		VSCouldNotEditFileError
	}

	//=====================================================================================
	// VSException class
	//-------------------------------------------------------------------------------------
	/// <summary>The exception that the code generation throws; ErrorCode tells the caller what
	/// went wrong and the message names the file, class or function concerned.</summary>
	//=====================================================================================
	[ClassInterface(ClassInterfaceType.None)]
	public class VSException : Exception
	{
		#region "Private data members."

		private VSErrorType _errorCode;

		#endregion

		#region "Constructors."

		public VSException(VSErrorType errorCode) : this(errorCode, string.Empty)
		{
		}

		/// <param name="errorCode">[input]: The error that occurred.</param>
		/// <param name="name">[input]: The file, class or function the error is about.</param>
		public VSException(VSErrorType errorCode, string name) : base(GetErrorText(errorCode, name))
		{
			_errorCode = errorCode;
		}

		#endregion

		#region "Public properties."

		public VSErrorType ErrorCode
		{
			get { return _errorCode; }
		}

		#endregion

		#region "Private methods."

		/// <summary>Builds the message, for example "The function could not be found: Add".</summary>
		private static string GetErrorText(VSErrorType errorCode, string name)
		{
			string text;
			switch (errorCode)
			{
				case VSErrorType.VSDTEIsNullError: text = "No Visual Studio automation object (DTE) was given"; break;
				case VSErrorType.VSProjectNotFoundError: text = "The project could not be found"; break;
				case VSErrorType.VSCouldNotAddProjectError: text = "The project could not be added to the solution"; break;
				case VSErrorType.VSSourceNotFoundError: text = "The source file could not be found"; break;
				case VSErrorType.VSCouldNotAddSourceError: text = "The source file could not be added to the project"; break;
				case VSErrorType.VSInvalidProjectLanguageError: text = "The project is in a language that is not supported"; break;
				case VSErrorType.VSInvalidFunctionLanguageError: text = "The function is in a language that is not supported"; break;
				case VSErrorType.VSClassNotFoundError: text = "The class could not be found"; break;
				case VSErrorType.VSFunctionNotFoundError: text = "The function could not be found"; break;
				case VSErrorType.VSFunctionAlreadyExistsError: text = "The function already exists"; break;
				case VSErrorType.VSCouldNotEditFileError: text = "The file could not be edited"; break;
				default: text = "Unknown Visual Studio error " + errorCode.ToString(); break;
			}
			if (!string.IsNullOrEmpty(name))
				text = text + ": " + name;
			return text;
		}

		#endregion
	}
}
