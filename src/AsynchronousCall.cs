using System.Threading;
using System.Runtime.InteropServices;

// This class provides methods to call code that tends to be unreliable in a loop until it succeeds or the attempts run out.

namespace NationalInstruments.Internal.VSCodeGeneration
{
    [ClassInterface(ClassInterfaceType.None)]
    public abstract class AsynchronousCall
    {
        /// <summary>
        /// Only this HRESULT and the next are retried. Any other COMException is rethrown at once,
        /// and exceptions of other types are never caught, so they leave on the first attempt.
        /// </summary>
        private const int callRejectedByCalleeErrorCode = unchecked ((int) 0x80010001);              // HRESULT [RPC_E_CALL_REJECTED] , can occur on calls from add-ins to Visual Studio (both .NET and VC++)
        private const int catastrophicFailureErrorCode = unchecked((int) 0x8001ffff);               // HRESULT [RPC_E_UNEXPECTED] , sometimes occurs on VC++ calls

        // These values make sure that we throw an error after 20 * 200 ms (4 seconds) in failing
        private const int numAttempts = 20;
        private const int sleepTime = 200;

        public delegate void AsyncCall();

        /// <summary>
        /// Calls one marshalled operation and retries it while the environment rejects the call or
        /// reports an unexpected failure. Each pass sleeps 200 ms, even the one that succeeds,
        /// before the loop checks callSucceeded.
        /// </summary>
        public static void MakeCall(AsyncCall call)
        {
            bool callSucceeded = false;
            int iteration = 0;

            while(!callSucceeded)
            {
                try
                {
                    call();
                    callSucceeded = true;
                }
                catch(COMException e)
                {
                    if(e.ErrorCode != callRejectedByCalleeErrorCode && e.ErrorCode != catastrophicFailureErrorCode)
                        throw e;

                    if(e.ErrorCode == callRejectedByCalleeErrorCode)
                        System.Diagnostics.Trace.WriteLine("***CallRejectedByCallee");
                    else if(e.ErrorCode == catastrophicFailureErrorCode)
                        System.Diagnostics.Trace.WriteLine("***CatastrophicFailureErrorCode");

                    if(iteration == numAttempts)
                        throw e;
                }
                ++iteration;
                Thread.Sleep(sleepTime);
            }
        }

        protected AsynchronousCall()
        { }

        /// <summary>
        /// Binds the delegate to the virtual Call once, in the constructor. Every retry then runs
        /// the same object, so the result fields hold the value of the last attempt that succeeded.
        /// </summary>
        protected abstract class AsyncCallObject
        {
            public AsyncCallObject()
            {
                AsyncDelegate = new AsyncCall(Call);
            }

            public AsyncCall AsyncDelegate;
            public abstract void Call();
        }
    }
}
