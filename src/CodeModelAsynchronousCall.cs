/*
 * Wraps EnvDTE CodeModel operations in call objects that run through AsynchronousCall.MakeCall.
 * Each static method builds an object holding its arguments and passes that object's AsyncDelegate
 * to MakeCall. Afterwards it returns the result field that Call filled in. The operations cover
 * adding a function, creating a type reference, synchronising a Visual C++ code model, and reading
 * code elements from either a CodeModel or a FileCodeModel.
 */
using System;
using EnvDTE;
using System.Runtime.InteropServices;

namespace NationalInstruments.Internal.VSCodeGeneration
{
	/// Class for interacting with code model's asynchronously.
	/// Providing asynchronous support allows for code model operations
	/// to become stable and event to be hooked when making calls.
	[ClassInterface(ClassInterfaceType.None)]
	public abstract class CodeModelAsynchronousCall: AsynchronousCall
	{
		#region Asynchronous call objects

		// A asynchronous call object is the object used to make calls on class,
		// namely CodeModel

		protected abstract class CodeModelAsyncCallObject: AsyncCallObject
		{	
			/// <summary>
			/// The FileCodeModel variant of CallGetCodeElements passes null here, and its Call uses
			/// that null to choose the file model.
			/// </summary>
			protected CodeModel _codeModel = null;
			
			public abstract override void Call();
			
			protected CodeModelAsyncCallObject(CodeModel codeModel): base()
			{
				_codeModel = codeModel;
			}
		}
		

		#endregion

		#region Calls

		/// <summary>
		/// All arguments pass unchanged to CodeModel.AddFunction inside CallAddFunction.Call.
		/// </summary>
		public static EnvDTE.CodeFunction AddFunction(
			EnvDTE.CodeModel codeModel,
			string name,
			object location,
			EnvDTE.vsCMFunction kind,
			object type,
			object position,
			EnvDTE.vsCMAccess access)
		{
			// create asynchronous call object
			CodeModelAsynchronousCall.CallAddFunction asyncObj = new CodeModelAsynchronousCall.CallAddFunction(
				codeModel,
				name,
				location,
				kind,
				type,
				position,
				access);
			
			// make the call
			CodeModelAsynchronousCall.MakeCall(asyncObj.AsyncDelegate);
			
			// Read after MakeCall; this stays null unless Call assigned it.
			return asyncObj.Function;
		}		
	
		public static EnvDTE.CodeTypeRef CreateCodeTypeRef(
			EnvDTE.CodeModel codeModel,
			object type)
		{
			// create asynchronous call object
			CodeModelAsynchronousCall.CallCreateCodeTypeRef asyncObj = new CodeModelAsynchronousCall.CallCreateCodeTypeRef(
				codeModel,
				type);

			// make the call
			CodeModelAsynchronousCall.MakeCall(asyncObj.AsyncDelegate);
			
			return asyncObj.TypeRef;
		}	
		
		/// <summary>
		/// Has an effect only when the model is an instance of the Visual C++ code model type; it
		/// returns no result.
		/// </summary>
		public static void VCSynchronize(EnvDTE.CodeModel codeModel)
		{
			// create asynchronous call object
			CodeModelAsynchronousCall.CallVCSynchronize asyncObj = new CodeModelAsynchronousCall.CallVCSynchronize(
				codeModel);
			
			// make the call
			CodeModelAsynchronousCall.MakeCall(asyncObj.AsyncDelegate);
		}
		
		public static EnvDTE.CodeElements GetCodeElements(
			EnvDTE.CodeModel codeModel)
		{
			// create asynchronous call object
			CodeModelAsynchronousCall.CallGetCodeElements asyncObj = new CodeModelAsynchronousCall.CallGetCodeElements(
				codeModel);
			
			// make the call
			CodeModelAsynchronousCall.MakeCall(asyncObj.AsyncDelegate);

			return asyncObj.CodeElementsCollection;
		}

		/// <summary>
		/// Reads elements from one file's code model rather than the project model.
		/// </summary>
		public static EnvDTE.CodeElements GetCodeElements(
			EnvDTE.FileCodeModel fileCodeModel )
		{
			// create asynchronous call object
			CodeModelAsynchronousCall.CallGetCodeElements asyncObj = new CodeModelAsynchronousCall.CallGetCodeElements(
				fileCodeModel );
			
			// make the call
			CodeModelAsynchronousCall.MakeCall( asyncObj.AsyncDelegate );

			return asyncObj.CodeElementsCollection;
		}

		#endregion

		#region Asynchronous call implementations

		protected class CallAddFunction: CodeModelAsyncCallObject
		{
			#region Members

			private string _name = null;
			private object _location = null;
			private EnvDTE.vsCMFunction _kind = 0;
			private object _type = null;
			private object _position = null;
			private EnvDTE.vsCMAccess _access = 0;
			private EnvDTE.CodeFunction _function = null;

			public EnvDTE.CodeFunction Function
			{
				get { return _function; }
			}

			#endregion

			#region Construction

			public CallAddFunction(
				EnvDTE.CodeModel codeModel,
				string name,
				object location,
				EnvDTE.vsCMFunction kind,
				object type,
				object position,
				EnvDTE.vsCMAccess access): 
				base(codeModel)
			{
				_name = name;
				_location = location;
				_kind = kind;
				_type = type;
				_position = position;
				_access = access;
				_function = null;
			}

			#endregion

			public override void Call()
			{
				_function = _codeModel.AddFunction(
					_name,
					_location,
					_kind,
					_type,
					_position,
					_access);
			}
		}
	
		protected class CallCreateCodeTypeRef: CodeModelAsyncCallObject
		{
			#region Members

			private object _type = null;
			private CodeTypeRef _typeRef = null;

			public CodeTypeRef TypeRef
			{
				get { return _typeRef; }
			}

			#endregion

			#region Construction

			public CallCreateCodeTypeRef(
				EnvDTE.CodeModel codeModel,
				object type): base(codeModel)
			{
				_type = type;
				_typeRef = null;
			}

			#endregion

			public override void Call()
			{
				_typeRef = _codeModel.CreateCodeTypeRef(_type);
			}
		}

		protected class CallVCSynchronize: CodeModelAsyncCallObject
		{
			#region Construction

			public CallVCSynchronize(
				EnvDTE.CodeModel codeModel): base(codeModel)
			{
			}

			#endregion

			public override void Call()
			{
				// The type is looked up at run time, and Synchronize is invoked by reflection as a
				// public instance method with no arguments; any other model type is left alone.
				Type vcCodeModelType = VCCodeGenerator.GetVCCodeModelType(_codeModel);
				if (vcCodeModelType.IsInstanceOfType(_codeModel))
					vcCodeModelType.InvokeMember(
						"Synchronize",
						System.Reflection.BindingFlags.InvokeMethod | 
							System.Reflection.BindingFlags.Instance |
							System.Reflection.BindingFlags.Public,
						null,
						_codeModel,
						null);
			}
		}

		protected class CallGetCodeElements: CodeModelAsyncCallObject
		{
			#region Members

			private EnvDTE.CodeElements _codeElements = null;
			private EnvDTE.FileCodeModel _fileCodeModel = null;

			public EnvDTE.CodeElements CodeElementsCollection
			{
				get { return _codeElements; }
			}

			#endregion

			#region Construction

			public CallGetCodeElements(
				EnvDTE.CodeModel codeModel): base(codeModel)
			{
				_codeElements = null;
				_fileCodeModel = null;
			}

			public CallGetCodeElements(
				EnvDTE.FileCodeModel fileCodeModel ) : base( null )
			{
				_codeElements = null;
				_fileCodeModel = fileCodeModel;
			}
			#endregion

			public override void Call()
			{
				// Whichever constructor ran decides the source: a non-null project model wins,
				// otherwise the file model is used.
				if ( _codeModel != null )
				{
					_codeElements = _codeModel.CodeElements;
				}
				else
				{
					_codeElements = _fileCodeModel.CodeElements;
				}
			}
		}

		#endregion

		#region Construction
		protected CodeModelAsynchronousCall() : base() {}
		#endregion
	}
}
