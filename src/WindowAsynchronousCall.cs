using System.Runtime.InteropServices;

using EnvDTE;

// This class provides methods to call code that tends to be unreliable in a loop until it succeeds or the attempts run out.

namespace NationalInstruments.Internal.VSCodeGeneration
{
    [ClassInterface(ClassInterfaceType.None)]
    public abstract class WindowAsynchronousCall : AsynchronousCall
    {
        /// <summary>
        /// Brings the window to the front and gives it the focus.
        /// </summary>
        public static void Activate(Window window)
        {
            CallActivate activate = new CallActivate(window);
            MakeCall(activate.AsyncDelegate);
        }

        protected WindowAsynchronousCall()
        { }

        /// <summary>
        /// Keeps the Window for every attempt.
        /// </summary>
        protected abstract class WindowAsyncCallObject : AsynchronousCall.AsyncCallObject
        {
            protected WindowAsyncCallObject(Window window)
                : base()
            {
                _window = window;
            }

            protected Window _window;
            public abstract override void Call();
        }

        protected class CallActivate : WindowAsyncCallObject
        {
            public CallActivate(Window window)
                : base(window)
            {
            }

            public override void Call()
            {
                _window.Activate();
            }
        }
    }
}
