using System;
using System.Runtime.InteropServices;

namespace NationalInstruments.Internal.VSCodeGeneration
{
	//=====================================================================================
	// TemplateDescriptor class
	//-------------------------------------------------------------------------------------
	/// <summary>The function that a code template holds: its language, return value,
	/// parameters, modifiers and body, and the using, #include and #import statements it
	/// needs. FunctionDescriptor adds the name and class to insert it under.</summary>
	//=====================================================================================
	[Guid("4DB83D7D-62AE-49F0-8787-F86D1731E11C")]
	[ClassInterface(ClassInterfaceType.AutoDual)]
	public class TemplateDescriptor
	{
		#region "Protected data members."

		protected FunctionLanguage _language;
		protected FunctionParameters _parameters;

		#endregion

		#region "Private data members."

		private EnvDTE.CodeTypeRef _returnValue;
		private string _returnValueString;
		private bool _isReturnValueArray;
		private string _modifiers;
		private string _body;
		private bool _isVBSub;
		private UsingStatements _usingStatements;
		private IncludeStatements _includeStatements;
		private ImportStatements _importStatements;

		#endregion

		#region "Public properties."

		public FunctionLanguage Language
		{
			get { return _language; }
			set { _language = value; }
		}

		public FunctionParameters Parameters
		{
			get { return _parameters; }
			set { _parameters = value; }
		}

		/// <summary>The return type from the code model; null when it is known only by ReturnValueString.</summary>
		public EnvDTE.CodeTypeRef ReturnValue
		{
			get { return _returnValue; }
			set { _returnValue = value; }
		}

		public string ReturnValueString
		{
			get { return _returnValueString; }
			set { _returnValueString = value; }
		}

		public bool IsReturnValueArray
		{
			get { return _isReturnValueArray; }
			set { _isReturnValueArray = value; }
		}

		/// <summary>The method modifiers, each followed by a space, for example "static ".</summary>
		public string Modifiers
		{
			get { return _modifiers; }
			set { _modifiers = value; }
		}

		/// <summary>The body as the generators insert it: for C# and C++ the text between the
		/// braces, for Visual Basic the text from the end of the signature line up to End Function
		/// or End Sub.</summary>
		public string Body
		{
			get { return _body; }
			set { _body = value; }
		}

		public bool IsVBSub
		{
			get { return _isVBSub; }
			set { _isVBSub = value; }
		}

		public UsingStatements UsingStatements
		{
			get { return _usingStatements; }
			set { _usingStatements = value; }
		}

		public IncludeStatements IncludeStatements
		{
			get { return _includeStatements; }
			set { _includeStatements = value; }
		}

		public ImportStatements ImportStatements
		{
			get { return _importStatements; }
			set { _importStatements = value; }
		}

		#endregion

		#region "Constructors."

		/// <summary>Constructs an empty template: no language, no parameters, no body.</summary>
		public TemplateDescriptor()
		{
			_language = FunctionLanguage.LanguageNone;
			_parameters = new FunctionParameters();
			_returnValue = null;
			_returnValueString = string.Empty;
			_isReturnValueArray = false;
			_modifiers = string.Empty;
			_body = string.Empty;
			_isVBSub = false;
			_usingStatements = new UsingStatements();
			_includeStatements = new IncludeStatements();
			_importStatements = new ImportStatements();
		}

		/// <summary>Constructs a deep copy of a template; the CodeTypeRef is shared.</summary>
		public TemplateDescriptor(TemplateDescriptor template)
		{
			_language = template.Language;
			_parameters = new FunctionParameters(template.Parameters);
			_returnValue = template.ReturnValue;
			_returnValueString = template.ReturnValueString;
			_isReturnValueArray = template.IsReturnValueArray;
			_modifiers = template.Modifiers;
			_body = template.Body;
			_isVBSub = template.IsVBSub;
			_usingStatements = new UsingStatements(template.UsingStatements);
			_includeStatements = new IncludeStatements(template.IncludeStatements);
			_importStatements = new ImportStatements(template.ImportStatements);
		}

		#endregion
	}
}
