/*
 * Reads a code element's start point through MakeCall's retry loop, either for the whole element
 * or for a chosen part. Each public method creates a CallGetStartPoint holding the element and
 * part, runs its AsyncDelegate through MakeCall, and returns the TextPoint that Call stored on the
 * attempt that succeeded.
 */
using System.Runtime.InteropServices;

using EnvDTE;

// This class provides methods to call code that tends to be unreliable in a loop until it succeeds or the attempts run out.

namespace NationalInstruments.Internal.VSCodeGeneration
{
    [ClassInterface(ClassInterfaceType.None)]
    public abstract class CodeElementAsynchronousCall : AsynchronousCall
    {
        public static TextPoint GetStartPoint(CodeElement codeElement)
        {
            CallGetStartPoint getStartPoint = new CallGetStartPoint(codeElement);
            MakeCall(getStartPoint.AsyncDelegate);
            return getStartPoint.StartPoint;
        }

        /// <summary>
        /// Passing vsCMPartWhole here gives the same result as the one-argument overload, because
        /// Call checks the part before choosing how to read the start point.
        /// </summary>
        public static TextPoint GetStartPoint(CodeElement codeElement, vsCMPart part)
        {
            CallGetStartPoint getStartPoint = new CallGetStartPoint(codeElement, part);
            MakeCall(getStartPoint.AsyncDelegate);
            return getStartPoint.StartPoint;
        }


        protected CodeElementAsynchronousCall()
        { }

        protected abstract class CodeElementAsyncCallObject : AsynchronousCall.AsyncCallObject
        {
            protected CodeElementAsyncCallObject(CodeElement codeElement)
                : base()
            {
                _codeElement = codeElement;
            }

            protected CodeElement _codeElement;
            public abstract override void Call();
        }

        protected class CallGetStartPoint : CodeElementAsyncCallObject
        {
            public CallGetStartPoint(CodeElement codeElement)
                :base(codeElement)
            {
                _startPoint = null;
                // The one-argument form defaults to the whole element, which makes Call read the
                // StartPoint property instead of calling GetStartPoint.
                _part = vsCMPart.vsCMPartWhole;
            }

            public CallGetStartPoint(CodeElement codeElement, vsCMPart part)
                : base(codeElement)
            {
                _startPoint = null;
                _part = part;
            }

            public TextPoint StartPoint { get { return _startPoint; } }

            private TextPoint _startPoint;
            private vsCMPart _part;

            public override void Call()
            {
                // Whole reads the StartPoint property; every other part is passed to
                // GetStartPoint, and the same branch is taken again on each retry.
                if (_part == vsCMPart.vsCMPartWhole)
                    _startPoint = _codeElement.StartPoint;
                else
                    _startPoint = _codeElement.GetStartPoint(_part);
            }
        }
    }
}
