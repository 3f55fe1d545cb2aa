/*
 * Wraps three CodeClass operations (adding a function and reading the class's end and start
 * points) so each runs through MakeCall's retry loop. Each public static method builds a fresh
 * helper object holding its arguments, passes that object's AsyncDelegate to MakeCall, and then
 * reads the result that the helper's Call stored in a field. The delegate is bound to the virtual
 * Call in the AsyncCallObject constructor, so MakeCall invokes the subclass override on every
 * attempt. A retryable COM error repeats the whole Call. Any other exception, or running out of
 * attempts, propagates out of the public method and no result is returned.
 */
using System.Runtime.InteropServices;

using EnvDTE;

// This class provides methods to call code that tends to be unreliable in a loop until it succeeds or the attempts run out.

namespace NationalInstruments.Internal.VSCodeGeneration
{
    [ClassInterface(ClassInterfaceType.None)]
    public abstract class CodeClassAsynchronousCall : AsynchronousCall
    {
        public static CodeFunction AddFunction(CodeClass codeClass, string name, vsCMFunction kind, object type, object position, vsCMAccess access, object location)
        {
            // A new helper per call keeps one call's arguments and result apart from any other
            // call's, and on each retry AddFunction is invoked again with the same stored
            // arguments.
            CallAddFunction addFunction = new CallAddFunction(codeClass, name, kind, type, position, access, location);
            MakeCall(addFunction.AsyncDelegate);
            // This is read only after MakeCall returns normally, so it holds the value from the
            // attempt that succeeded.
            return addFunction.Function;
        }

        public static TextPoint GetEndPoint(CodeClass codeClass)
        {
            CallGetEndPoint getEndPoint = new CallGetEndPoint(codeClass);
            MakeCall(getEndPoint.AsyncDelegate);
            return getEndPoint.EndPoint;
        }

        public static TextPoint GetStartPoint(CodeClass codeClass)
        {
            CallGetStartPoint getStartPoint = new CallGetStartPoint(codeClass);
            MakeCall(getStartPoint.AsyncDelegate);
            return getStartPoint.StartPoint;
        }

        protected CodeClassAsynchronousCall()
        { }

        /// <summary>
        /// Shared base that keeps the target class for the concrete helpers; each override of Call
        /// reads _codeClass and writes its own result field.
        /// </summary>
        protected abstract class CodeClassAsyncCallObject : AsynchronousCall.AsyncCallObject
        {
            protected CodeClassAsyncCallObject(CodeClass codeClass)
                : base()
            {
                _codeClass = codeClass;
            }

            protected CodeClass _codeClass;
            public abstract override void Call();
        }

        protected class CallAddFunction : CodeClassAsyncCallObject
        {
            public CallAddFunction(CodeClass codeClass, string name, vsCMFunction kind, object type, object position, vsCMAccess access, object location)
                : base(codeClass)
            {
                _name = name;
                _kind = kind;
                _type = type;
                _position = position;
                _access = access;
                _location = location;
                _function = null;
            }

            public CodeFunction Function { get { return _function; } }

            private string _name;
            private vsCMFunction _kind;
            private object _type;
            private object _position;
            private vsCMAccess _access;
            private object _location;
            private CodeFunction _function;

            public override void Call()
            {
                _function = _codeClass.AddFunction(_name, _kind, _type, _position, _access, _location);
            }
        }

        protected class CallGetEndPoint : CodeClassAsyncCallObject
        {
            public CallGetEndPoint(CodeClass codeClass)
                : base(codeClass)
            {
                _endPoint = null;
            }

            public TextPoint EndPoint { get { return _endPoint; } }

            private TextPoint _endPoint;

            public override void Call()
            {
                _endPoint = _codeClass.EndPoint;
            }
        }

        protected class CallGetStartPoint : CodeClassAsyncCallObject
        {
            public CallGetStartPoint(CodeClass codeClass)
                : base(codeClass)
            {
                _startPoint = null;
            }

            public TextPoint StartPoint { get { return _startPoint; } }

            private TextPoint _startPoint;

            public override void Call()
            {
                _startPoint = _codeClass.StartPoint;
            }
        }
    }
}
