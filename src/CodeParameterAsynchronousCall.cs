using System;
using EnvDTE;
using System.Runtime.InteropServices;

namespace NationalInstruments.Internal.VSCodeGeneration
{
	/// Class for interacting with code parameters asynchronously
	/// Providing asynchronous support allows for code parameter operations
	/// to become stable and event to be hooked when making calls.
	[ClassInterface(ClassInterfaceType.None)]
	public abstract class CodeParameterAsynchronousCall: AsynchronousCall
	{
		#region Asynchronous call objects

		// A asynchronous call object is the object used to make calls on class,
		// namely CodeParameter

		protected abstract class CodeParameterAsyncCallObject: AsyncCallObject
		{	
			protected CodeParameter _codeParameter = null;
			
			public abstract override void Call();
			
			protected CodeParameterAsyncCallObject(CodeParameter codeParameter): base()
			{
				_codeParameter = codeParameter;
			}
		}

		#endregion

		#region Calls

		/// <summary>
		/// Routes the rename through MakeCall. Nothing is returned, so any failure shows up only as
		/// an exception from the call.
		/// </summary>
		public static void ChangeName(
			CodeParameter codeParameter,
			string name)
		{
			// create asynchronous call object
			CodeParameterAsynchronousCall.CallChangeName asyncObj = new CodeParameterAsynchronousCall.CallChangeName(
				codeParameter,
				name);
				
			// make the call
			CodeParameterAsynchronousCall.MakeCall(asyncObj.AsyncDelegate);
		}

		
		/// <summary>
		/// Routes the type change through MakeCall so it runs the same way as every other code
		/// model edit.
		/// </summary>
		public static void SetType(
			CodeParameter codeParameter,
			CodeTypeRef type)
		{
			// create asynchronous call object
			CodeParameterAsynchronousCall.CallSetType asyncObj = new CodeParameterAsynchronousCall.CallSetType(
				codeParameter,
				type);
				
			// make the call
			CodeParameterAsynchronousCall.MakeCall(asyncObj.AsyncDelegate);
		}

		#endregion

		#region Asynchronous call implementations

		protected class CallChangeName: CodeParameterAsyncCallObject
		{
			#region Members

			private string _name = null;

			#endregion

			#region Construction

			public CallChangeName(
				CodeParameter codeParameter,
				string name): 
				base(codeParameter)
			{
				_name = name;
			}

			#endregion

			public override void Call()
			{
				// Renaming goes through the code model, so the editor text of the parameter
				// changes as well.
				_codeParameter.Name = _name;
			}
		}

		protected class CallSetType: CodeParameterAsyncCallObject
		{
			#region Members

			private CodeTypeRef _type = null;

			#endregion

			#region Construction

			public CallSetType(
				CodeParameter codeParameter,
				CodeTypeRef type): 
				base(codeParameter)
			{
				_type = type;
			}

			#endregion

			public override void Call()
			{
				// The type must be a CodeTypeRef from the same code model, such as one made by
				// CodeModelAsynchronousCall.CreateCodeTypeRef.
				_codeParameter.Type = _type;
			}
		}

		#endregion

		#region Construction
		protected CodeParameterAsynchronousCall() : base() {}
		#endregion
	}
}
