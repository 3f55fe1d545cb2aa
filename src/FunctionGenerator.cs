/*
 * Runs EnvDTE EditPoint operations through AsynchronousCall.MakeCall, and defines value types that
 * describe a function, its parameters, and import and include statements. Each static
 * EditPointAsynchronousCall method stores its arguments in a nested call object and passes that
 * object's AsyncDelegate to MakeCall. It then reads any result or out value back from the object.
 * FunctionDescriptor renders a prototype from its name and class plus the return type and
 * parameters it inherits from TemplateDescriptor, using each FunctionParameter's keyword-stripped
 * type. The statement and parameter classes and the two ArrayList-backed collections compare by
 * value; the collections compare item by item, in order.
 */
using System;
using System.Collections;
using EnvDTE;
using EnvDTE80;
using Microsoft.VisualBasic;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Collections.Generic;

namespace NationalInstruments.Internal.VSCodeGeneration
{
	#region EditPointAsynchronousCall

	/// <summary>
	/// Static facade over EnvDTE.EditPoint. Each public method creates one nested call object and
	/// hands its AsyncDelegate to AsynchronousCall.MakeCall. Methods with results read them from
	/// that object right after MakeCall returns. Adding an operation means adding a wrapper here
	/// and a call class below whose Call does the real EditPoint work.
	/// </summary>
	[ClassInterface(ClassInterfaceType.None)]
	public abstract class EditPointAsynchronousCall : AsynchronousCall
	{
		#region EditPoint Methods

		/// <summary>
		/// Every wrapper follows this pattern: argument values are stored in the call object when
		/// it is built, not when Call runs.
		/// </summary>
		public static void MoveToLineAndOffset(EnvDTE.EditPoint editPoint, int line, int offset)
		{
			EditPointAsynchronousCall.CallMoveToLineAndOffset dlg = new EditPointAsynchronousCall.CallMoveToLineAndOffset(editPoint, line, offset);
			AsynchronousCall.MakeCall(dlg.AsyncDelegate);
		}

		/// <summary>
		/// The three Delete overloads differ only in which CallDelete constructor they use. That
		/// choice decides whether Call deletes up to a TextPoint, up to an EditPoint, or a count of
		/// characters.
		/// </summary>
		public static void Delete(EnvDTE.EditPoint editPoint, EnvDTE.TextPoint endPoint)
		{
			EditPointAsynchronousCall.CallDelete dlg = new EditPointAsynchronousCall.CallDelete(editPoint, endPoint);
			AsynchronousCall.MakeCall(dlg.AsyncDelegate);
		}
		public static void Delete(EnvDTE.EditPoint editPoint, EnvDTE.EditPoint endPoint)
		{
			EditPointAsynchronousCall.CallDelete dlg = new EditPointAsynchronousCall.CallDelete(editPoint, endPoint);
			AsynchronousCall.MakeCall(dlg.AsyncDelegate);
		}
		public static void Delete(EnvDTE.EditPoint editPoint, int count)
		{
			EditPointAsynchronousCall.CallDelete dlg = new EditPointAsynchronousCall.CallDelete(editPoint, count);
			AsynchronousCall.MakeCall(dlg.AsyncDelegate);
		}

		public static void Insert(EnvDTE.EditPoint editPoint, string text)
		{
			EditPointAsynchronousCall.CallInsert dlg = new EditPointAsynchronousCall.CallInsert(editPoint, text);
			AsynchronousCall.MakeCall(dlg.AsyncDelegate);
		}

		public static void SmartFormat(EnvDTE.EditPoint editPoint, EnvDTE.TextPoint endPoint)
		{
			EditPointAsynchronousCall.CallSmartFormat dlg = new EditPointAsynchronousCall.CallSmartFormat(editPoint, endPoint);
			AsynchronousCall.MakeCall(dlg.AsyncDelegate);
		}
		public static void SmartFormat(EnvDTE.EditPoint editPoint, EnvDTE.EditPoint endPoint)
		{
			EditPointAsynchronousCall.CallSmartFormat dlg = new EditPointAsynchronousCall.CallSmartFormat(editPoint, endPoint);
			AsynchronousCall.MakeCall(dlg.AsyncDelegate);
		}

		public static void MoveToPoint(EnvDTE.EditPoint editPoint, EnvDTE.TextPoint textPoint)
		{
			EditPointAsynchronousCall.CallMoveToPoint dlg = new EditPointAsynchronousCall.CallMoveToPoint(editPoint, textPoint);
			AsynchronousCall.MakeCall(dlg.AsyncDelegate);
		}

		/// <summary>
		/// endPoint and tags go into the call object and are copied back after MakeCall, so the ref
		/// arguments end up holding whatever FindPattern left in them. The return value is the
		/// object's Found flag, which starts false.
		/// </summary>
		public static bool FindPattern(EnvDTE.EditPoint editPoint, string pattern, int flags, ref EnvDTE.EditPoint endPoint, ref EnvDTE.TextRanges tags)
		{
			EditPointAsynchronousCall.CallFindPattern dlg = new EditPointAsynchronousCall.CallFindPattern(editPoint, pattern, flags, endPoint, tags);
			AsynchronousCall.MakeCall(dlg.AsyncDelegate);
			endPoint = dlg.EndPoint;
			tags = dlg.Tags;
			return dlg.Found;
		}
		public static void CharRight(EnvDTE.EditPoint editPoint, int count)
		{
			EditPointAsynchronousCall.CallCharRight dlg = new EditPointAsynchronousCall.CallCharRight(editPoint, count);
			AsynchronousCall.MakeCall(dlg.AsyncDelegate);
		}

		public static void CharLeft(EnvDTE.EditPoint editPoint, int count)
		{
			EditPointAsynchronousCall.CallCharLeft dlg = new EditPointAsynchronousCall.CallCharLeft(editPoint, count);
			AsynchronousCall.MakeCall(dlg.AsyncDelegate);
		}

		public static void StartOfLine(EnvDTE.EditPoint editPoint)
		{
			EditPointAsynchronousCall.CallStartOfLine dlg = new EditPointAsynchronousCall.CallStartOfLine(editPoint);
			AsynchronousCall.MakeCall(dlg.AsyncDelegate);
		}

		public static void EndOfLine(EnvDTE.EditPoint editPoint)
		{
			EditPointAsynchronousCall.CallEndOfLine dlg = new EditPointAsynchronousCall.CallEndOfLine(editPoint);
			AsynchronousCall.MakeCall(dlg.AsyncDelegate);
		}
		/// <summary>
		/// The three GetText overloads mirror the Delete overloads. They return the text
		/// CallGetText stored, which is null if its Call did not run.
		/// </summary>
		public static string GetText(EnvDTE.EditPoint editPoint, EnvDTE.TextPoint endPoint)
		{
			EditPointAsynchronousCall.CallGetText dlg = new EditPointAsynchronousCall.CallGetText(editPoint, endPoint);
			AsynchronousCall.MakeCall(dlg.AsyncDelegate);
			return dlg.Text;
		}
		public static string GetText(EnvDTE.EditPoint editPoint, EnvDTE.EditPoint endPoint)
		{
			EditPointAsynchronousCall.CallGetText dlg = new EditPointAsynchronousCall.CallGetText(editPoint, endPoint);
			AsynchronousCall.MakeCall(dlg.AsyncDelegate);
			return dlg.Text;
		}
		public static string GetText(EnvDTE.EditPoint editPoint, int count)
		{
			EditPointAsynchronousCall.CallGetText dlg = new EditPointAsynchronousCall.CallGetText(editPoint, count);
			AsynchronousCall.MakeCall(dlg.AsyncDelegate);
			return dlg.Text;
		}

		/// <summary>
		/// Goes through CallLineDown, which adds line breaks at the end of the document instead of
		/// stopping there; LineUp has no such handling.
		/// </summary>
		public static void LineDown(EnvDTE.EditPoint editPoint, int count)
		{
			EditPointAsynchronousCall.CallLineDown dlg = new EditPointAsynchronousCall.CallLineDown(editPoint, count);
			AsynchronousCall.MakeCall(dlg.AsyncDelegate);
		}

		public static void LineUp(EnvDTE.EditPoint editPoint, int count)
		{
			EditPointAsynchronousCall.CallLineUp dlg = new EditPointAsynchronousCall.CallLineUp(editPoint, count);
			AsynchronousCall.MakeCall(dlg.AsyncDelegate);
		}

		public static void StartOfDocument(EnvDTE.EditPoint editPoint)
		{
			EditPointAsynchronousCall.CallStartOfDocument dlg = new EditPointAsynchronousCall.CallStartOfDocument(editPoint);
			AsynchronousCall.MakeCall(dlg.AsyncDelegate);
		}

		public static void EndOfDocument(EnvDTE.EditPoint editPoint)
		{
			EditPointAsynchronousCall.CallEndOfDocument dlg = new EditPointAsynchronousCall.CallEndOfDocument(editPoint);
			AsynchronousCall.MakeCall(dlg.AsyncDelegate);
		}

		/// <summary>
		/// Creates an edit point from a plain TextPoint. The call object is built with no edit
		/// point and keeps the new one in its inherited field.
		/// </summary>
		public static EnvDTE.EditPoint TextPointCreateEditPoint(EnvDTE.TextPoint textPoint)
		{
			EditPointAsynchronousCall.CallTextPointCreateEditPoint dlg = new EditPointAsynchronousCall.CallTextPointCreateEditPoint(textPoint);
			AsynchronousCall.MakeCall(dlg.AsyncDelegate);
			return dlg.EditPoint;
		}

		/// <summary>
		/// Returns the text from startLine up to but not including exclusiveEndLine, as passed to
		/// EditPoint.GetLines; the result is an empty string if Call never ran.
		/// </summary>
		public static string GetLines(EnvDTE.EditPoint editPoint, int startLine, int exclusiveEndLine)
		{
			EditPointAsynchronousCall.CallGetLines dlg = new EditPointAsynchronousCall.CallGetLines(editPoint, startLine, exclusiveEndLine);
			AsynchronousCall.MakeCall(dlg.AsyncDelegate);
			return dlg.Text;
		}

		/// <summary>
		/// Returns a second edit point created from editPoint. CallCreateEditPoint keeps it in its
		/// own field, apart from the source.
		/// </summary>
		public static EnvDTE.EditPoint CreateEditPoint(EnvDTE.EditPoint editPoint)
		{
			EditPointAsynchronousCall.CallCreateEditPoint dlg = new EditPointAsynchronousCall.CallCreateEditPoint(editPoint);
			AsynchronousCall.MakeCall(dlg.AsyncDelegate);
			return dlg.EditPoint;
		}
		#endregion

		#region EditPointAsyncCallObject

		/// <summary>
		/// Base for every call object here; it holds the EditPoint the operation acts on.
		/// Re-declaring Call as an abstract override makes each subclass supply its own Call.
		/// </summary>
		protected abstract class EditPointAsyncCallObject : AsynchronousCall.AsyncCallObject
		{
			/// <summary>
			/// Target of the operation. CallTextPointCreateEditPoint starts it as null and uses it
			/// to hold its result.
			/// </summary>
			protected EnvDTE.EditPoint _editPoint;

			abstract public override void Call();

			protected EditPointAsyncCallObject(EnvDTE.EditPoint editPoint)
			{
				_editPoint = editPoint;
			}
		} // class EditPointAsyncCallObject

		#endregion

		#region Asynchronous Calls

		protected class CallMoveToLineAndOffset : EditPointAsynchronousCall.EditPointAsyncCallObject
		{
			private int _line;
			private int _offset;
			public CallMoveToLineAndOffset(EnvDTE.EditPoint editPoint, int line, int offset) : base(editPoint)
			{
				_line = line;
				_offset = offset;
			}

			override public void Call()
			{
				_editPoint.MoveToLineAndOffset(_line, _offset);
			}
		} // class CallMoveToLineAndOffset

		/// <summary>
		/// Each constructor sets only one way to mark the end, leaving the other two null or zero,
		/// and Call tests them in a fixed order.
		/// </summary>
		protected class CallDelete : EditPointAsynchronousCall.EditPointAsyncCallObject
		{
			private EnvDTE.TextPoint _endPointText;
			private EnvDTE.EditPoint _endPointEdit;
			private int _count;
			public CallDelete(EnvDTE.EditPoint editPoint, EnvDTE.TextPoint endPoint) : base(editPoint)
			{
				_endPointText = endPoint;
				_endPointEdit = null;
				_count = 0;
			}
			public CallDelete(EnvDTE.EditPoint editPoint, EnvDTE.EditPoint endPoint) : base(editPoint)
			{
				_endPointText = null;
				_endPointEdit = endPoint;
				_count = 0;
			}
			public CallDelete(EnvDTE.EditPoint editPoint, int count) : base(editPoint)
			{
				_endPointText = null;
				_endPointEdit = null;
				_count = count;
			}

			/// <summary>
			/// Checks the TextPoint end first, then the EditPoint end, then falls back to the
			/// count. A null end point passed to either end-point constructor therefore reaches
			/// EditPoint as Delete(0).
			/// </summary>
			override public void Call()
			{
				if (_endPointText != null)
					_editPoint.Delete(_endPointText);
				else if (_endPointEdit != null)
					_editPoint.Delete(_endPointEdit);
				else
					_editPoint.Delete(_count);
			}
		} // class CallDelete

		protected class CallInsert : EditPointAsynchronousCall.EditPointAsyncCallObject
		{
			private string _text;
			public CallInsert(EnvDTE.EditPoint editPoint, string text) : base(editPoint)
			{
				_text = text;
			}

			override public void Call()
			{
				_editPoint.Insert(_text);
			}
		} // class CallInsert

		protected class CallSmartFormat : EditPointAsynchronousCall.EditPointAsyncCallObject
		{
			private EnvDTE.TextPoint _endPointText;
			private EnvDTE.EditPoint _endPointEdit;
			public CallSmartFormat(EnvDTE.EditPoint editPoint, EnvDTE.TextPoint endPoint) : base(editPoint)
			{
				_endPointText = endPoint;
				_endPointEdit = null;
			}
			public CallSmartFormat(EnvDTE.EditPoint editPoint, EnvDTE.EditPoint endPoint) : base(editPoint)
			{
				_endPointText = null;
				_endPointEdit = endPoint;
			}

			/// <summary>
			/// Picks the EditPoint overload whenever no TextPoint end was stored. Unlike
			/// CallDelete, there is no count form.
			/// </summary>
			override public void Call()
			{
				if (_endPointText == null)
					_editPoint.SmartFormat(_endPointEdit);
				else
					_editPoint.SmartFormat(_endPointText);
			}
		} // class CallSmartFormat

		protected class CallMoveToPoint : EditPointAsynchronousCall.EditPointAsyncCallObject
		{
			EnvDTE.TextPoint _textPoint;
			public CallMoveToPoint(EnvDTE.EditPoint editPoint, EnvDTE.TextPoint textPoint) : base(editPoint)
			{
				_textPoint = textPoint;
			}

			override public void Call()
			{
				_editPoint.MoveToPoint(_textPoint);
			}
		} // class CallMoveToPoint

		/// <summary>
		/// Holds the in and out state of EditPoint.FindPattern so the static wrapper can read the
		/// found flag, end point and tag ranges once the call is made.
		/// </summary>
		protected class CallFindPattern : EditPointAsynchronousCall.EditPointAsyncCallObject
		{
			string _pattern;
			int _flags;
			EnvDTE.EditPoint _endPoint;
			EnvDTE.TextRanges _tags;
			bool _found;
			public bool Found
			{
				get { return _found; }
			}

			public EnvDTE.EditPoint EndPoint
			{
				get { return _endPoint; }
			}

			public EnvDTE.TextRanges Tags
			{
				get { return _tags; }
			}
			public CallFindPattern(EnvDTE.EditPoint editPoint, string pattern, int flags, EnvDTE.EditPoint endPoint, EnvDTE.TextRanges tags) : base(editPoint)
			{
				_pattern = pattern;
				_flags = flags;
				_endPoint = endPoint;
				_tags = tags;
				_found = false;
			}

			override public void Call()
			{
				// _endPoint and _tags are passed by ref, so FindPattern can replace them; the
				// EndPoint and Tags properties then return the replaced values.
				_found = _editPoint.FindPattern(_pattern, _flags, ref _endPoint, ref _tags);
			}
		} //class CallFindPattern

		protected class CallCharRight : EditPointAsynchronousCall.EditPointAsyncCallObject
		{
			int _count;
			public CallCharRight(EnvDTE.EditPoint editPoint, int count) : base(editPoint)
			{
				_count = count;
			}

			override public void Call()
			{
				_editPoint.CharRight(_count);
			}
		} // class CallCharRight

		protected class CallCharLeft : EditPointAsynchronousCall.EditPointAsyncCallObject
		{
			int _count;
			public CallCharLeft(EnvDTE.EditPoint editPoint, int count) : base(editPoint)
			{
				_count = count;
			}

			override public void Call()
			{
				_editPoint.CharLeft(_count);
			}
		} // class CallCharLeft

		protected class CallStartOfLine : EditPointAsynchronousCall.EditPointAsyncCallObject
		{
			public CallStartOfLine(EnvDTE.EditPoint editPoint) : base(editPoint)
			{
			}

			override public void Call()
			{
				_editPoint.StartOfLine();
			}
		} // class CallStartOfLine

		protected class CallEndOfLine : EditPointAsynchronousCall.EditPointAsyncCallObject
		{
			public CallEndOfLine(EnvDTE.EditPoint editPoint) : base(editPoint)
			{
			}

			override public void Call()
			{
				_editPoint.EndOfLine();
			}
		} // class CallEndOfLine

		protected class CallGetText : EditPointAsynchronousCall.EditPointAsyncCallObject
		{
			EnvDTE.TextPoint _endPointText;
			EnvDTE.EditPoint _endPointEdit;
			int _count;

			string _text;
			public string Text
			{
				get { return _text; }
			}

			public CallGetText(EnvDTE.EditPoint editPoint, EnvDTE.TextPoint endPoint) : base(editPoint)
			{
				_endPointText = endPoint;
				_endPointEdit = null;
				_count = 0;
			}

			public CallGetText(EnvDTE.EditPoint editPoint, EnvDTE.EditPoint endPoint) : base(editPoint)
			{
				_endPointText = null;
				_endPointEdit = endPoint;
				_count = 0;
			}

			public CallGetText(EnvDTE.EditPoint editPoint, int count) : base(editPoint)
			{
				_endPointText = null;
				_endPointEdit = null;
				_count = count;
			}

			/// <summary>
			/// Uses the same end-selection order as CallDelete: TextPoint end, then EditPoint end,
			/// then count. _text stays null until this runs.
			/// </summary>
			override public void Call()
			{
				if (_endPointText != null)
					_text = _editPoint.GetText(_endPointText);
				else if (_endPointEdit != null)
					_text = _editPoint.GetText(_endPointEdit);
				else
					_text = _editPoint.GetText(_count);
			}

		} // class CallGetText

		protected class CallLineDown : EditPointAsynchronousCall.EditPointAsyncCallObject
		{
			int _count;
			public CallLineDown(EnvDTE.EditPoint editPoint, int count) : base(editPoint)
			{
				_count = count;
			}

			/// <summary>
			/// Moves one line per pass, going to the end of the current line first. If that is the
			/// end of the document, the pass inserts a line break instead of calling LineDown, so
			/// the document grows rather than the point stopping short. Example: a count of 2 on
			/// the second-to-last line moves down once, then on the last line inserts one line
			/// break. A count of zero or less does nothing.
			/// </summary>
			override public void Call()
			{
				for (int index = 0; index < _count; ++index)
				{
					_editPoint.EndOfLine();
					if (_editPoint.AtEndOfDocument)
						_editPoint.Insert(StringConstants.NewLine);
					else
						_editPoint.LineDown(1);
				}
			}
		} // class CallLineDown

		protected class CallLineUp : EditPointAsynchronousCall.EditPointAsyncCallObject
		{
			int _count;
			public CallLineUp(EnvDTE.EditPoint editPoint, int count) : base(editPoint)
			{
				_count = count;
			}

			override public void Call()
			{
				// Passes count straight to EditPoint.LineUp, with no special handling at the start
				// of the document.
				_editPoint.LineUp(_count);
			}
		} // class CallLineUp

		protected class CallStartOfDocument : EditPointAsynchronousCall.EditPointAsyncCallObject
		{
			public CallStartOfDocument(EnvDTE.EditPoint editPoint) : base(editPoint)
			{
			}

			override public void Call()
			{
				_editPoint.StartOfDocument();
			}
		} // class CallStartOfDocument

		protected class CallEndOfDocument : EditPointAsynchronousCall.EditPointAsyncCallObject
		{
			public CallEndOfDocument(EnvDTE.EditPoint editPoint) : base(editPoint)
			{
			}

			override public void Call()
			{
				_editPoint.EndOfDocument();
			}
		} // class CallEndOfDocument

		/// <summary>
		/// Has no edit point to act on, so it passes null to the base and reuses _editPoint as the
		/// output slot. The EditPoint property is null until Call runs.
		/// </summary>
		protected class CallTextPointCreateEditPoint : EditPointAsynchronousCall.EditPointAsyncCallObject
		{
			EnvDTE.TextPoint _textPoint;
			public EnvDTE.EditPoint EditPoint
			{
				get { return _editPoint; }
			}
			public CallTextPointCreateEditPoint(EnvDTE.TextPoint textPoint) : base(null)
			{
				_textPoint = textPoint;
			}

			override public void Call()
			{
				_editPoint = _textPoint.CreateEditPoint();
			}
		} // class CallTextPointCreateEditPoint

		protected class CallGetLines : EditPointAsynchronousCall.EditPointAsyncCallObject
		{
			int _startLine, _endLine;
			string _text;
			public string Text
			{
				get { return _text; }
			}
			/// <summary>
			/// _text starts empty rather than null, so Text is an empty string if Call never runs.
			/// </summary>
			public CallGetLines(EnvDTE.EditPoint editPoint, int startLine, int endLine) : base(editPoint)
			{
				_startLine = startLine;
				_endLine = endLine;
				_text = string.Empty;
			}

			override public void Call()
			{
				_text = _editPoint.GetLines(_startLine, _endLine);
			}
		} // class CallGetLines

		/// <summary>
		/// Keeps the new edit point in _newEditPoint, apart from _editPoint, the source it is
		/// created from.
		/// </summary>
		protected class CallCreateEditPoint : EditPointAsynchronousCall.EditPointAsyncCallObject
		{
			EnvDTE.EditPoint _newEditPoint;
			public EnvDTE.EditPoint EditPoint
			{
				get { return _newEditPoint; }
			}
			public CallCreateEditPoint(EnvDTE.EditPoint editPoint) : base(editPoint)
			{
			}

			override public void Call()
			{
				_newEditPoint = _editPoint.CreateEditPoint();
			}
		} // class CallCreateEditPoint
		#endregion
	} //class EditPointAsynchronousCall

	#endregion

	#region FunctionDescriptor

	/// <summary>
	/// Function description built on TemplateDescriptor that adds the function's name and owning
	/// class. The return type, parameter list and language that GetPrototype reads all come from
	/// the base.
	/// </summary>
	[Guid("ED83B677-9AE6-4aa1-AC13-8DADDB37B466")]
	[ClassInterface(ClassInterfaceType.AutoDual)]
	public class FunctionDescriptor : TemplateDescriptor
	{
		private string _name;
		private string _class;

		public string Name
		{
			set { _name = value; }
			get { return _name; }
		}

		public string Class
		{
			set { _class = value; }
			get { return _class; }
		}

		public FunctionDescriptor()
		{
		}

		/// <summary>
		/// Copies the base through TemplateDescriptor's copy constructor, then copies the name and
		/// class.
		/// </summary>
		public FunctionDescriptor(FunctionDescriptor function) : base(function)
		{
			_name = function.Name;
			_class = function.Class;
		}

		/// <summary>
		/// Takes the contents of the given template and attaches a function name and class to them.
		/// </summary>
		public FunctionDescriptor(TemplateDescriptor template, string functionName, string className) : base(template)
		{
			_name = functionName;
			_class = className;
		}

		/// <summary>
		/// Builds a declaration-style signature from the trimmed return type, an optional class
		/// qualifier, the name and each parameter's trimmed TypeString, with no parameter names or
		/// default values. Example: return type " int ", class Foo, name Bar and parameter types
		/// int and char* give "int Foo::Bar(int, char*)" for LanguageVC, and "int Foo.Bar(int,
		/// char*)" for any other language.
		/// </summary>
		public string GetPrototype()
		{
			string prototype = string.Empty;

			prototype = prototype + this.ReturnValueString.Trim() + " ";
			// An empty class name leaves the function name unqualified, e.g. "int Bar(int,
			// char*)". Otherwise the separator is :: for LanguageVC and a dot for every other
			// language.
			if (_class != string.Empty)
			{
				prototype = prototype + _class;
				if (_language == FunctionLanguage.LanguageVC)
					prototype = prototype + "::";
				else
					prototype = prototype + ".";
			}
			prototype = prototype + _name;
			prototype = prototype + "(";
			// firstTime puts ", " before every parameter but the first; an empty list gives "()".
			bool firstTime = true;
			foreach (FunctionParameter parameter in _parameters)
			{
				if (firstTime == false)
				{
					prototype = prototype + ", ";
				}
				prototype = prototype + parameter.TypeString.Trim();
				firstTime = false;
			}
			prototype = prototype + ")";

			return prototype;
		}
	} // class FunctionDescriptor

	#endregion

	#region FunctionParameter

	/// <summary>
	/// Describes one parameter. The type is kept twice: _vcTypeString holds the type text as given,
	/// and _typeString holds that text with struct, class and enum keywords dropped by
	/// RemoveCppPrefixes. When a CodeTypeRef is given, its AsString supplies _typeString instead.
	/// </summary>
	[Guid("A63B5806-0F4C-4581-ADCC-09E134043984")]
	[ClassInterface(ClassInterfaceType.AutoDual)]
	public class FunctionParameter
	{
		private string _name;
		private string _defaultValue;
		private CodeTypeRef _type;
		private string _typeString;
		private string _vcTypeString;
		private bool _isArray;
		private string _modifier;
		/// <summary>
		/// Matches an identifier of at least two characters followed by whitespace.
		/// Single-character identifiers never match, and neither does a last word with no
		/// whitespace after it.
		/// </summary>
		private const string _wordRegex = "[_a-zA-Z][0-9_a-zA-Z]+[\\s]+";

		public CodeTypeRef CodeRefType
		{
			get { return _type; }
			// Setting a non-null type refreshes _typeString from AsString but leaves _vcTypeString
			// unchanged. Setting null keeps the old _typeString.
			set 
			{ 
				_type = value;
				if (null != _type)
				{
					_typeString = _type.AsString;
				}
			}
		}

		/// <summary>
		/// The getter returns the stripped form. The setter stores the given text as the VC form
		/// and derives the stripped form from it, exactly as the VCTypeString setter does.
		/// </summary>
		public string TypeString
		{
			get { return _typeString; }
			set 
			{ 
				_vcTypeString = value; 
				_typeString = this.RemoveCppPrefixes(_vcTypeString); 
			}
		}

		public string VCTypeString
		{
			// Falls back to the trimmed stripped type when no VC text is stored, as for parameters
			// built from a CodeTypeRef. Both branches trim.
			get
			{
				if (_vcTypeString == string.Empty)
					return TypeString.Trim();
 
				return _vcTypeString.Trim();
			}
			set 
			{
				_vcTypeString = value; 
				_typeString = RemoveCppPrefixes(_vcTypeString); 
			}
		}
		
		public string Name
		{
			get { return _name; }
			set { _name = value; }
		}

		public string DefaultValue
		{
			get { return _defaultValue; }
			set { _defaultValue = value; }
		}

		public bool IsArray
		{
			set { _isArray = value; }
			get { return _isArray; }
		}

		public string Modifier
		{
			set { _modifier = value; }
			get { return _modifier; }
		}

		public FunctionParameter()
		{
			_name = string.Empty;
			_type = null;
			_defaultValue = string.Empty;
			_typeString = string.Empty;
			_vcTypeString = string.Empty;
			_isArray = false;
			_modifier = string.Empty;
		}

		/// <summary>
		/// Keeps the type text as given for VCTypeString and its keyword-stripped form for
		/// TypeString; for example, "const struct Foo *" gives "const Foo *".
		/// </summary>
		public FunctionParameter(string name, string type) : this()
		{
			_name = name;
			_typeString = this.RemoveCppPrefixes(type);
			_vcTypeString = type;
		}

		public FunctionParameter(string name, string type, string defaultValue) : this(name, type)
		{
			_defaultValue = defaultValue;
		}

		/// <summary>
		/// Leaves _vcTypeString empty, so VCTypeString later falls back to TypeString. A null type
		/// gives an empty TypeString.
		/// </summary>
		public FunctionParameter(string name, CodeTypeRef type) : this()
		{
			_name = name;
			_type = type;
			if (null != _type)
			{
				_typeString = _type.AsString;
			}
			else
			{
				_typeString = string.Empty;
			}
		}

		public FunctionParameter(string name, CodeTypeRef type, string defaultValue) : this(name, type)
		{
			_defaultValue = defaultValue;
		}

		/// <summary>
		/// Copies through the getters, so the copy's VC text is the original's trimmed
		/// VCTypeString, fallback included. The CodeTypeRef reference is shared, and the copy still
		/// compares equal to the original under ==.
		/// </summary>
		public FunctionParameter(FunctionParameter parameter)
		{
			_name = parameter.Name;
			_type = parameter.CodeRefType;
			_typeString = parameter.TypeString;
			_defaultValue = parameter.DefaultValue;
			_vcTypeString = parameter.VCTypeString;
			_isArray = parameter.IsArray;
			_modifier = parameter.Modifier;
		}

		public override bool Equals(object obj)
		{
			// An object that is not a FunctionParameter becomes null through as and so compares
			// unequal.
			return this == obj as FunctionParameter;
		}

		public static bool operator == (FunctionParameter functionParameter1, FunctionParameter functionParameter2)
		{
			if (ReferenceEquals(functionParameter1, functionParameter2))
				return true;
			if (ReferenceEquals(functionParameter1, null) || ReferenceEquals(functionParameter2, null))
				return false;
			// All seven properties must match. CodeRefType is an interface, so != here compares
			// references: two parameters holding equivalent but distinct CodeTypeRef objects are
			// unequal. Strings compare by value, and the VCTypeString getter's trimming and
			// fallback apply on both sides.
			if (functionParameter1.Name != functionParameter2.Name ||
				functionParameter1.CodeRefType != functionParameter2.CodeRefType ||
				functionParameter1.DefaultValue != functionParameter2.DefaultValue ||
				functionParameter1.TypeString != functionParameter2.TypeString ||
				functionParameter1.VCTypeString != functionParameter2.VCTypeString ||
				functionParameter1.IsArray != functionParameter2.IsArray ||
				functionParameter1.Modifier != functionParameter2.Modifier)
				return false;

			return true;
		}

		public static bool operator != (FunctionParameter functionParameter1, FunctionParameter functionParameter2)
		{
			return !(functionParameter1 == functionParameter2);
		}

		public override int GetHashCode()
		{
			// Equal parameters have the same name, so they share this hash code.
			return _name == null ? 0 : _name.GetHashCode();
		}

		/// <summary>
		/// Rebuilds the type text match by match, with i marking how far the copy has reached. A
		/// kept word is copied along with the text before it, a dropped keyword has only the text
		/// before it copied, and whatever follows the last match is appended. Trace for "const
		/// struct Foo *": "const " is kept (i=6), "struct " is dropped (i=13), "Foo " is kept
		/// (i=17), and "*" is appended, giving "const Foo *".
		/// </summary>
		private string RemoveCppPrefixes(string type)
		{
			string returnString = string.Empty;
			Regex r = new Regex(_wordRegex);
			MatchCollection mc = r.Matches(type);
			int i = 0;
			foreach (Match m in mc)
			{
				// The keyword must be followed by exactly one space to be dropped. Any text
				// between the previous match and this one is kept, before a keyword or any other
				// word.
				if (m.Value == "struct " || m.Value == "class " || m.Value == "enum ")
				{
					returnString = returnString + type.Substring(i,m.Index - i);
				}
				else
				{
					returnString += type.Substring(i, m.Index + m.Length - i);
				}
				i = m.Index + m.Length;
			}
			// When the last match reaches the end of the string, nothing is left to append; with
			// no matches at all, the whole text is returned unchanged.
			if (i != type.Length)
				returnString = returnString + type.Substring(i);

			return returnString;
		}
	} // class FunctionParameter

	#endregion

	#region FunctionParameters

	/// <summary>
	/// Ordered list of FunctionParameter items backed by an ArrayList. The typed members accept
	/// only FunctionParameter, but a list passed to the ArrayList constructor is used as it is.
	/// </summary>
	[Guid("0C66B8BD-CDBA-473f-AD31-B646A5BDAE5A")]
	[ClassInterface(ClassInterfaceType.AutoDual)]
	public class FunctionParameters : ICollection
	{
		private ArrayList _parameters;

		public FunctionParameters()
		{
			_parameters = new ArrayList();
		}

		/// <summary>
		/// Deep copy: each item goes through FunctionParameter's copy constructor, so edits to the
		/// copy's items do not reach the source.
		/// </summary>
		public FunctionParameters(FunctionParameters parameters)
		{
			_parameters = new ArrayList();
			for (int index = 0; index < parameters.Count; ++index)
			{
				_parameters.Add(new FunctionParameter(parameters[index]));
			}
		}

		/// <summary>
		/// Uses the given list itself as the backing store, with no copy, so later changes made
		/// through either reference show in both.
		/// </summary>
		public FunctionParameters(ArrayList parameters)
		{
			_parameters = parameters;
		}

		public int Add(FunctionParameter parameter)
		{
			return _parameters.Add(parameter);
		}

		public void Clear()
		{
			_parameters.Clear();
		}

		public int Count
		{
			get { return _parameters.Count; }
		}

		public void Insert(int index, FunctionParameter parameter)
		{
			_parameters.Insert(index, parameter);
		}

		public void Remove(FunctionParameter parameter)
		{
			// ArrayList.Remove matches by Equals, so this removes the first value-equal parameter,
			// which need not be the same instance; nothing happens if none matches.
			_parameters.Remove(parameter);
		}

		public void RemoveAt(int index)
		{
			_parameters.RemoveAt(index);
		}

		public FunctionParameter this[int index] 
		{
			get
			{
				// An item that is not a FunctionParameter, which only the ArrayList constructor
				// can introduce, reads back as null.
				return _parameters[index] as FunctionParameter;
			}
			set
			{
				_parameters[index] = value;
			}
		}

		public void CopyTo(Array array, int index)
		{
			_parameters.CopyTo(array, index);
		}

		/// <summary>
		/// Reports itself as not synchronized; SyncRoot is the collection itself, for callers that
		/// lock on it.
		/// </summary>
		public bool IsSynchronized
		{
			get { return false; }
		}

		public object SyncRoot
		{
			get { return this; }
		}

		public IEnumerator GetEnumerator()
		{
			return _parameters.GetEnumerator();
		}

		public override bool Equals(object obj)
		{
			return this == obj as FunctionParameters;
		}

		/// <summary>
		/// Equal collections have the same count and equal items at each index.
		/// </summary>
		public static bool operator == (FunctionParameters functionParameters1, FunctionParameters functionParameters2)
		{
			if (ReferenceEquals(functionParameters1, functionParameters2))
				return true;
			if (ReferenceEquals(functionParameters1, null) || ReferenceEquals(functionParameters2, null))
				return false;
			if (functionParameters1.Count != functionParameters2.Count)
				return false;
			for (int count = 0; count < functionParameters1._parameters.Count; ++count)
			{
				// The static object.Equals used here treats two null items as equal and otherwise
				// calls FunctionParameter.Equals. Items therefore compare by value in order, and
				// the same parameters in a different order are unequal.
				if (!Equals(functionParameters1[count], functionParameters2[count]))
					return false;
			}
			return true;
		}

		public static bool operator != (FunctionParameters functionParameters1, FunctionParameters functionParameters2)
		{
			return !(functionParameters1 == functionParameters2);
		}

		public override int GetHashCode()
		{
			// Equal collections have the same count.
			return _parameters.Count;
		}
	} // class FunctionParameters

	#endregion

	#region ImportStatement

	/// <summary>
	/// Splits one import line into the file-name part and the attribute text after it. Only the
	/// constructors that take text parse it, each once; setting FullText later does not re-parse.
	/// </summary>
	[Guid("5A422F2C-DA0B-46bd-B0E0-66F6497E45F5")]
	[ClassInterface(ClassInterfaceType.AutoDual)]
	public class ImportStatement
	{
		string _fullText;
		string _comment;
		string _importFile;
		string _attributes;
		/// <summary>
		/// Matches a name in double quotes or angle brackets followed by whitespace, which is
		/// included in the match. Because .+ is greedy, a match runs to the last closing delimiter
		/// of its kind that is followed by whitespace.
		/// </summary>
		private const string _fileNameRegex = "(((\\\".+\\\")|(\\<.+\\>))\\s+)";

		public string FullText
		{
			get
			{
				// When no text is stored, as after the default constructor and setters, the text
				// is ImportFile followed directly by Attributes, with nothing added between them.
				if (_fullText == string.Empty)
					return _importFile + _attributes;
				else
					return _fullText;
			}
			set { _fullText = value; }
		}

		public string Comment
		{
			set { _comment = value; }
			get { return _comment; }
		}

		public string ImportFile
		{
			set { _importFile = value; }
			get { return _importFile; }
		}

		public string Attributes
		{
			set { _attributes = value; }
			get { return _attributes; }
		}

		public ImportStatement()
		{
			_fullText = string.Empty;
			_comment = string.Empty;
			_importFile = string.Empty;
			_attributes = string.Empty;
		}

		public ImportStatement(string fullText)
		{
			_fullText = fullText;
			_comment = string.Empty;
			_importFile = this.GetFile(fullText);
			_attributes = this.GetAttributes(fullText);
		}

		public ImportStatement(string fullText, string comment)
		{
			_fullText = fullText; 
			_comment = comment;
			_importFile = this.GetFile(fullText);
			_attributes = this.GetAttributes(fullText);
		}

		/// <summary>
		/// FullText is read through its getter, so a statement with no stored text gives the copy
		/// the composed file-plus-attributes text as its stored text.
		/// </summary>
		public ImportStatement(ImportStatement import)
		{
			_fullText = import.FullText;
			_comment = import.Comment;
			_importFile = import.ImportFile;
			_attributes = import.Attributes;
		}

		public override bool Equals(object obj)
		{
			return this == obj as ImportStatement;
		}

		public static bool operator == (ImportStatement importStatement1, ImportStatement importStatement2)
		{
			if (ReferenceEquals(importStatement1, importStatement2))
				return true;
			if (ReferenceEquals(importStatement1, null) || ReferenceEquals(importStatement2, null))
				return false;
			// Only file and attributes decide equality; FullText and Comment are ignored, so the
			// same import with a different comment or spacing elsewhere can compare equal.
			if (importStatement1.ImportFile != importStatement2.ImportFile ||
				importStatement1.Attributes != importStatement2.Attributes)
				return false;

			return true;
		}

		public static bool operator != (ImportStatement importStatement1, ImportStatement importStatement2)
		{
			return !(importStatement1 == importStatement2);
		}

		public override int GetHashCode()
		{
			// Equal statements have the same file, so they share this hash code.
			return _importFile == null ? 0 : _importFile.GetHashCode();
		}

		/// <summary>
		/// Returns the first match, delimiters and trailing whitespace included, or an empty
		/// string. Example: for "&lt;x.tlb&gt; y" the file is "&lt;x.tlb&gt; " with its space. Text
		/// that ends right after the closing delimiter has no whitespace there and gives an empty
		/// file.
		/// </summary>
		private string GetFile(string importText)
		{
			string file = string.Empty;
			Regex r = new Regex(_fileNameRegex);
			MatchCollection mc = r.Matches(importText);
			if (mc.Count > 0)
			{
				Match m = mc[0];
				file = m.Value;
			}

			return file;
		}

		/// <summary>
		/// Finds the first occurrence of the file text, escaped so it matches literally, keeps
		/// everything after it, then removes comments by the VC rules. With no file, the escaped
		/// pattern is empty and matches at index 0, so the whole text minus comments becomes the
		/// attributes.
		/// </summary>
		private string GetAttributes(string importText)
		{
			string attributes = string.Empty;

			string file = GetFile(importText);
			Regex r = new Regex(Regex.Escape(file));
			MatchCollection mc = r.Matches(importText);
			if (mc.Count > 0)
			{
				Match m = mc[0];
				attributes = importText.Substring(m.Index + m.Length);
			}

			return StringConstants.RemoveComments(attributes, FunctionLanguage.LanguageVC);
		}
	} // class ImportStatement

	#endregion

	#region ImportStatements

	/// <summary>
	/// Ordered list of ImportStatement items over an ArrayList, with the same copy, sharing and
	/// equality rules as FunctionParameters. It does not declare ICollection, though foreach still
	/// works through its public GetEnumerator.
	/// </summary>
	[Guid("EC0C310C-4B67-4f4e-969F-E548B120BB07")]
	[ClassInterface(ClassInterfaceType.AutoDual)]
	public class ImportStatements
	{
		private ArrayList _imports;

		public ImportStatements()
		{
			_imports = new ArrayList();
		}

		/// <summary>
		/// Deep copy through ImportStatement's copy constructor, which fills FullText from the
		/// source's getter.
		/// </summary>
		public ImportStatements(ImportStatements imports)
		{
			_imports = new ArrayList();
			for (int index = 0; index < imports.Count; ++index)
			{
				_imports.Add(new ImportStatement(imports[index]));
			}
		}

		/// <summary>
		/// Shares the given list without copying it, so changes through either reference show in
		/// both.
		/// </summary>
		public ImportStatements(ArrayList imports)
		{
			_imports = imports;
		}

		public int Add(ImportStatement import)
		{
			return _imports.Add(import);
		}

		public void Clear()
		{
			_imports.Clear();
		}

		public int Count
		{
			get { return _imports.Count; }
		}

		public void Insert(int index, ImportStatement import)
		{
			_imports.Insert(index, import);
		}

		public void Remove(ImportStatement import)
		{
			// Removes the first item equal by file and attributes, which need not be the same
			// instance.
			_imports.Remove(import);
		}

		public void RemoveAt(int index)
		{
			_imports.RemoveAt(index);
		}

		public ImportStatement this[int index] 
		{
			get
			{
				return _imports[index] as ImportStatement;
			}
			set
			{
				_imports[index] = value;
			}
		}

		public void CopyTo(Array array, int index)
		{
			_imports.CopyTo(array, index);
		}

		public bool IsSynchronized
		{
			get { return false; }
		}

		public object SyncRoot
		{
			get { return this; }
		}

		public IEnumerator GetEnumerator()
		{
			return _imports.GetEnumerator();
		}

		public override bool Equals(object obj)
		{
			return this == obj as ImportStatements;
		}

		/// <summary>
		/// Equal collections have the same count and equal items at each index.
		/// </summary>
		public static bool operator == (ImportStatements importStatements1, ImportStatements importStatements2)
		{
			if (ReferenceEquals(importStatements1, importStatements2))
				return true;
			if (ReferenceEquals(importStatements1, null) || ReferenceEquals(importStatements2, null))
				return false;
			if (importStatements1.Count != importStatements2.Count)
				return false;
			for (int count = 0; count < importStatements1._imports.Count; ++count)
			{
				// Items compare by file and attributes, in order; two null items count as equal.
				if (!Equals(importStatements1[count], importStatements2[count]))
					return false;
			}

			return true;
		}

		public static bool operator != (ImportStatements importStatements1, ImportStatements importStatements2)
		{
			return !(importStatements1 == importStatements2);
		}

		public override int GetHashCode()
		{
			// Equal collections have the same count.
			return _imports.Count;
		}
	} // class ImportStatements

	#endregion

	#region IncludeStatement

	/// <summary>
	/// One include line and its comment. Only Text takes part in equality and hashing, and it is
	/// compared exactly, with no trimming, so includes differing only in comment are equal.
	/// </summary>
	[Guid("9C552671-BB58-4ebe-B61B-ABA668BBD66E")]
	[ClassInterface(ClassInterfaceType.AutoDual)]
	public class IncludeStatement
	{
		string _text;
		string _comment;

		public string Text
		{
			get { return _text; }
			set { _text = value; }
		}

		public string Comment
		{
			set { _comment = value; }
			get { return _comment; }
		}

		public IncludeStatement()
		{
			_text = string.Empty;
			_comment = string.Empty;
		}

		public IncludeStatement(string text)
		{
			_text = text;
			_comment = string.Empty;
		}

		public IncludeStatement(string text, string comment)
		{
			_text = text; 
			_comment = comment;
		}

		public IncludeStatement(IncludeStatement include)
		{
			_text = include.Text;
			_comment = include.Comment;
		}

		public override bool Equals(object obj)
		{
			return this == obj as IncludeStatement;
		}

		public static bool operator == (IncludeStatement includeStatement1, IncludeStatement includeStatement2)
		{
			if (ReferenceEquals(includeStatement1, includeStatement2))
				return true;
			if (ReferenceEquals(includeStatement1, null) || ReferenceEquals(includeStatement2, null))
				return false;
			if (includeStatement1.Text != includeStatement2.Text)
				return false;

			return true;
		}

		public static bool operator != (IncludeStatement includeStatement1, IncludeStatement includeStatement2)
		{
			return !(includeStatement1 == includeStatement2);
		}

		public override int GetHashCode()
		{
			// Equal statements have the same text, so they share this hash code.
			return _text == null ? 0 : _text.GetHashCode();
		}
	} // class IncludeStatement

	#endregion
}
