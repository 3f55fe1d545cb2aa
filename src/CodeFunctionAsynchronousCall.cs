/*
 * Wraps CodeFunction operations (reading start and end points, adding and enumerating parameters,
 * renaming, and getting or setting VC++ body and declaration text) so each runs through MakeCall's
 * retry loop. Every public static method builds a fresh helper that stores its arguments and
 * passes the helper's AsyncDelegate to MakeCall; for reads, it returns the field that Call filled
 * on the successful attempt. The VC++ helpers get the VC code-function type through
 * VCCodeGenerator and use reflection, acting only when the function is an instance of that type.
 * Exceptions other than the two retryable COM errors, or exhausted attempts, propagate to the
 * caller.
 */
using System; // For Type/Assembly manipulations
using System.Runtime.InteropServices;

using EnvDTE;
using EnvDTE80;

// This class provides methods to call code that tends to be unreliable in a loop until it succeeds or the attempts run out.

namespace NationalInstruments.Internal.VSCodeGeneration
{
    [ClassInterface(ClassInterfaceType.None)]
    public abstract class CodeFunctionAsynchronousCall : AsynchronousCall
    {
        public static TextPoint GetStartPoint(CodeFunction codeFunction)
        {
            CallGetStartPoint getStartPoint = new CallGetStartPoint(codeFunction);
            MakeCall(getStartPoint.AsyncDelegate);
            return getStartPoint.StartPoint;
        }

        /// <summary>
        /// With vsCMPartWhole this matches the one-argument overload, since Call reads the
        /// StartPoint property for that part.
        /// </summary>
        public static TextPoint GetStartPoint(CodeFunction codeFunction, vsCMPart part)
        {
            CallGetStartPoint getStartPoint = new CallGetStartPoint(codeFunction, part);
            MakeCall(getStartPoint.AsyncDelegate);
            return getStartPoint.StartPoint;
        }

        /// <summary>
        /// Returns the end point of the whole function; unlike GetStartPoint, there is no
        /// part-specific overload.
        /// </summary>
        public static TextPoint GetEndPoint(CodeFunction codeFunction)
        {
            CallGetEndPoint getEndPoint = new CallGetEndPoint(codeFunction);
            MakeCall(getEndPoint.AsyncDelegate);
            return getEndPoint.EndPoint;
        }

        /// <summary>
        /// Type and position are passed as object and forwarded unchanged to
        /// CodeFunction.AddParameter; this method neither checks nor converts them.
        /// </summary>
        public static CodeParameter AddParameter(CodeFunction codeFunction, string name, object type, object position)
        {
            CallAddParameter addParameter = new CallAddParameter(codeFunction, name, type, position);
            MakeCall(addParameter.AsyncDelegate);
            return addParameter.Parameter;
        }

        /// <summary>
        /// Has no effect, and raises no error, when the function is not an instance of the VC
        /// code-function type.
        /// </summary>
        public static void SetVCFunctionBody(CodeFunction codeFunction, string body)
        {
            CallSetVCFunctionBody setVCFunctionBody = new CallSetVCFunctionBody(codeFunction, body);
            MakeCall(setVCFunctionBody.AsyncDelegate);
        }
         // We need to do this to get around limitations of VC++ AddFunction
        public static void SetFunctionName(CodeFunction codeFunction, string name)
        {
            CallSetFunctionName setFunctionName = new CallSetFunctionName(codeFunction, name);
            MakeCall(setFunctionName.AsyncDelegate);
        }

        /// <summary>
        /// Returns string.Empty when the function is not of the VC code-function type, and null
        /// when the reflected getter yields something that is not a string.
        /// </summary>
        public static string GetVCDeclarationText(CodeFunction codeFunction)
        {
            CallGetVCDeclarationText getVCDeclarationText = new CallGetVCDeclarationText(codeFunction);
            MakeCall(getVCDeclarationText.AsyncDelegate);
            return getVCDeclarationText.DeclarationText;
        }

        /// <summary>
        /// Writes the declaration only for VC code functions; for any other function it returns
        /// normally having changed nothing.
        /// </summary>
        public static void SetVCDeclarationText(CodeFunction codeFunction, string declarationText)
        {
            CallSetVCDeclarationText setVCDeclarationText = new CallSetVCDeclarationText(codeFunction, declarationText);
            MakeCall(setVCDeclarationText.AsyncDelegate);
        }

        /// <summary>
        /// Reads Parameters.Count inside the retried call, so the collection lookup and the count
        /// are repeated together on a retry.
        /// </summary>
        public static int GetParameterCount(CodeFunction codeFunction)
        {
            CallGetParameterCount getParameterCount = new CallGetParameterCount(codeFunction);
            MakeCall(getParameterCount.AsyncDelegate);
            return getParameterCount.ParameterCount;
        }

        /// <summary>
        /// The index is forwarded unchanged to Parameters.Item on each attempt, and no range check
        /// is done here.
        /// </summary>
        public static CodeParameter GetParameterItem(CodeFunction codeFunction, int index)
        {
            CallGetParameterItem getParameterItem = new CallGetParameterItem(codeFunction, index);
            MakeCall(getParameterItem.AsyncDelegate);
            return getParameterItem.ParameterItem;
        }

        protected CodeFunctionAsynchronousCall()
        { }

        /// <summary>
        /// Base for every helper in this class: it keeps the target function and leaves Call, the
        /// step MakeCall repeats, to each subclass.
        /// </summary>
        protected abstract class CodeFunctionAsyncCallObject : AsynchronousCall.AsyncCallObject
        {
            protected CodeFunctionAsyncCallObject(CodeFunction codeFunction)
                : base()
            {
                _codeFunction = codeFunction;
            }

            protected CodeFunction _codeFunction;
            public abstract override void Call();
        }

        protected class CallGetStartPoint : CodeFunctionAsyncCallObject
        {
            public CallGetStartPoint(CodeFunction codeFunction)
                :base(codeFunction)
            {
                _startPoint = null;
                // Defaulting to whole makes the one-argument overload read the StartPoint
                // property.
                _part = vsCMPart.vsCMPartWhole;
            }

            public CallGetStartPoint(CodeFunction codeFunction, vsCMPart part)
                : base(codeFunction)
            {
                _startPoint = null;
                _part = part;
            }

            public TextPoint StartPoint { get { return _startPoint; } }

            private TextPoint _startPoint;
            private vsCMPart _part;

            public override void Call()
            {
                // Any part other than whole goes to GetStartPoint; whole reads the StartPoint
                // property.
                if (_part != vsCMPart.vsCMPartWhole)
                    _startPoint = _codeFunction.GetStartPoint(_part);
                else
                    _startPoint = _codeFunction.StartPoint;
            }
        }

        protected class CallGetEndPoint : CodeFunctionAsyncCallObject
        {
            public CallGetEndPoint(CodeFunction codeFunction)
                : base(codeFunction)
            {
                _endPoint = null;
            }

            public TextPoint EndPoint { get { return _endPoint; } }

            private TextPoint _endPoint;

            public override void Call()
            {
                _endPoint = _codeFunction.EndPoint;
            }
        }

        protected class CallAddParameter : CodeFunctionAsyncCallObject
        {
            public CallAddParameter(CodeFunction codeFunction, string name, object type, object position)
                : base(codeFunction)
            {
                _name = name;
                _type = type;
                _position = position;
                // Stays null if MakeCall throws, but in that case AddParameter never reaches the
                // line that reads Parameter.
                _parameter = null;
            }

            public CodeParameter Parameter { get { return _parameter; } }

            private string _name;
            private object _type;
            private object _position;
            private CodeParameter _parameter;

            public override void Call()
            {
                // Repeated with identical arguments on each retry, and the returned parameter is
                // kept only from the attempt that did not throw.
                _parameter = _codeFunction.AddParameter(_name, _type, _position);
            }
        }

        protected class CallSetVCFunctionBody : CodeFunctionAsyncCallObject
        {
            public CallSetVCFunctionBody(CodeFunction codeFunction, string body)
                : base(codeFunction)
            {
                _body = body;
            }

            private string _body;

            public override void Call()
            {
                // Find the Microsoft.VisualStudio.VCCodeModel.dll assembly and load it
                Type vcCodeFunctionType = VCCodeGenerator.GetVCCodeFunctionType(_codeFunction.DTE);
                // The DTE lookup and type resolution happen inside Call, so they are retried along
                // with the property write; a function of another type is left untouched.
                if (vcCodeFunctionType.IsInstanceOfType(_codeFunction))
                    vcCodeFunctionType.GetProperty("BodyText").GetSetMethod().Invoke(_codeFunction, new object[] { _body });
            }
        }

        protected class CallSetFunctionName : CodeFunctionAsyncCallObject
        {
            public CallSetFunctionName(CodeFunction codeFunction, string name)
                : base(codeFunction)
            {
                _name = name;
            }

            private string _name;

            public override void Call()
            {
                // Unlike the VC++ helpers, this sets Name through the CodeFunction interface with
                // no type check.
                _codeFunction.Name = _name;
            }
        }

        protected class CallGetVCDeclarationText : CodeFunctionAsyncCallObject
        {
            public CallGetVCDeclarationText(CodeFunction codeFunction)
                : base(codeFunction)
            {
                // This starting value is kept when the function is not of the VC type, since Call
                // then assigns nothing.
                _declarationText = string.Empty;
            }

            public string DeclarationText { get { return _declarationText; } }

            private string _declarationText;

            public override void Call()
            {
                // Find the Microsoft.VisualStudio.VCCodeModel.dll assembly and load it
                Type vcCodeFunctionType = VCCodeGenerator.GetVCCodeFunctionType(_codeFunction.DTE);
                // Only the getter of DeclarationText is invoked, and the as cast turns a
                // non-string result into null rather than throwing.
                if (vcCodeFunctionType.IsInstanceOfType(_codeFunction))
                    _declarationText = vcCodeFunctionType.GetProperty("DeclarationText").GetGetMethod().Invoke(_codeFunction, null) as string;
            }
        }

        protected class CallSetVCDeclarationText : CodeFunctionAsyncCallObject
        {
            public CallSetVCDeclarationText(CodeFunction codeFunction, string declarationText)
                : base(codeFunction)
            {
                _declarationText = declarationText;
            }

            private string _declarationText;

            public override void Call()
            {
                // Find the Microsoft.VisualStudio.VCCodeModel.dll assembly and load it
                Type vcCodeFunctionType = VCCodeGenerator.GetVCCodeFunctionType(_codeFunction.DTE);
                // Mirrors the getter helper but invokes the property's setter with the stored text
                // as its single argument; non-VC functions are skipped.
                if (vcCodeFunctionType.IsInstanceOfType(_codeFunction))
                    vcCodeFunctionType.GetProperty("DeclarationText").GetSetMethod().Invoke(_codeFunction, new object[] { _declarationText });
            }
        }

        protected class CallGetParameterCount : CodeFunctionAsyncCallObject
        {
            public CallGetParameterCount(CodeFunction codeFunction)
                : base(codeFunction)
            {
                _count = 0;
            }

            public int ParameterCount { get { return _count; } }

            private int _count;

            public override void Call()
            {
                _count = _codeFunction.Parameters.Count;
            }
        }

        protected class CallGetParameterItem : CodeFunctionAsyncCallObject
        {
            public CallGetParameterItem(CodeFunction codeFunction, int index)
                : base(codeFunction)
            {
                _index = index;
                _parameterItem = null;
            }

            public CodeParameter ParameterItem { get { return _parameterItem; } }

            private CodeParameter _parameterItem;
            private int _index;

            public override void Call()
            {
                // Item returns a CodeElement, and the as cast gives null, not an exception, when
                // that element is not a CodeParameter.
                _parameterItem = _codeFunction.Parameters.Item(_index) as CodeParameter;
            }
        }
    }
}
