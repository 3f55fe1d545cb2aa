/*
 * Reads the size of a CodeElements collection and fetches single items from it, each through
 * MakeCall's retry loop. A public method creates a helper holding the collection and any index,
 * hands its AsyncDelegate to MakeCall, and returns the field that Call filled once an attempt
 * succeeded.
 */
using System.Runtime.InteropServices;

using EnvDTE;

// This class provides methods to call code that tends to be unreliable in a loop until it succeeds or the attempts run out.

namespace NationalInstruments.Internal.VSCodeGeneration
{
    [ClassInterface(ClassInterfaceType.None)]
    public abstract class CodeElementsAsynchronousCall : AsynchronousCall
    {
        public static int GetCount(CodeElements codeElements)
        {
            CallGetCount getCount = new CallGetCount(codeElements);
            MakeCall(getCount.AsyncDelegate);
            return getCount.Count;
        }

        /// <summary>
        /// Count and item reads are separate retried calls, each with its own helper object, so
        /// nothing is cached between a GetCount and later GetItem calls.
        /// </summary>
        public static CodeElement GetItem(CodeElements codeElements, int index)
        {
            CallGetItem getItem = new CallGetItem(codeElements, index);
            MakeCall(getItem.AsyncDelegate);
            return getItem.Item;
        }

        protected CodeElementsAsynchronousCall()
        { }

        protected abstract class CodeElementsAsyncCallObject : AsynchronousCall.AsyncCallObject
        {
            protected CodeElementsAsyncCallObject(CodeElements codeElements)
                : base()
            {
                _codeElements = codeElements;
            }

            protected CodeElements _codeElements;
            public abstract override void Call();
        }

        protected class CallGetCount : CodeElementsAsyncCallObject
        {
            public CallGetCount(CodeElements codeElements)
                : base(codeElements)
            {
                // Zero is only a starting value: MakeCall returns to GetCount only after Call has
                // overwritten it, so it never reaches the caller after a failure.
                _count = 0;
            }

            public int Count { get { return _count; } }

            private int _count;

            public override void Call()
            {
                _count = _codeElements.Count;
            }
        }

        protected class CallGetItem : CodeElementsAsyncCallObject
        {
            public CallGetItem(CodeElements codeElements, int index)
                : base(codeElements)
            {
                _index = index;
                _codeElement = null;
            }

            public CodeElement Item { get { return _codeElement; } }

            private int _index;
            private CodeElement _codeElement;

            public override void Call()
            {
                // The stored index goes to Item unchanged on every attempt, and no range check is
                // made here.
                _codeElement = _codeElements.Item(_index);
            }
        }
    }
}
