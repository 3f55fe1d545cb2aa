using System;
using System.Runtime.InteropServices;

namespace NationalInstruments.Internal.VSCodeGeneration
{
	//=====================================================================================
	// WizardLauncher class
	//-------------------------------------------------------------------------------------
	/// <summary>This class opens Visual Studio's New Project dialog.</summary>
	//=====================================================================================
	[ClassInterface(ClassInterfaceType.None)]
	public class WizardLauncher : AsynchronousCall
	{
		#region "Private data members."

		private EnvDTE._DTE _dte;

		#endregion

		#region "Constructors."

		/// <param name="dte">[input]: EnvDTE._DTE object whose New Project command is run.</param>
		public WizardLauncher(EnvDTE._DTE dte)
		{
			if (dte == null)
				throw new VSException(VSErrorType.VSDTEIsNullError);

			_dte = dte;
		}

		#endregion

		#region "Public methods."

		/// <summary>Runs the File.NewProject command; Visual Studio shows its wizard.</summary>
		public void Launch()
		{
			CallExecuteCommand callObject = new CallExecuteCommand(_dte, StringConstants.DTENewProject);
			MakeCall(callObject.AsyncDelegate);
		}

		#endregion

		#region "Protected classes."

		/// <summary>This class asynchronously runs a Visual Studio command.</summary>
		protected class CallExecuteCommand : AsyncCallObject
		{
			private EnvDTE._DTE _dte;
			private string _command;

			public CallExecuteCommand(EnvDTE._DTE dte, string command)
			{
				_dte = dte;
				_command = command;
			}

			/// <summary>The method that gets called asynchronously</summary>
			public override void Call()
			{
				_dte.ExecuteCommand(_command, string.Empty);
			}
		}

		#endregion
	}
}
