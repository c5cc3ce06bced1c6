/*
 * Creates the library's auto- and manual-reset events and waits on them by unwrapping each
 * IResetEvent into its underlying WaitHandle, translating WaitHandle results into WaitResult
 * values. Every event passed in must implement IWaitHandleProvider, as the PC event classes do, or
 * the cast throws InvalidCastException.
 */
using System;
using System.Threading;

namespace MelbeMex.Sys.Threading
{
    /// <summary>
    /// Factory for creating events
    /// </summary>
    public class EventFactory : IEventFactory
    {
        /// <summary>
        /// Integer value of WaitResult.Abandoned_0, the boundary above which a WaitAny index is
        /// reported as an offset from Abandoned_0.
        /// </summary>
        private const int WaitAbandoned = (int)WaitResult.Abandoned_0;

        #region IEventFactory Members

        public IResetEvent CreateAutoResetEvent(bool initialState)
        {
            return (new PCAutoResetEvent(initialState));
        }

        public IResetEvent CreateManualResetEvent(bool initialState)
        {
            return (new PCManualResetEvent(initialState));
        }

        public WaitResult WaitOne(IResetEvent oneEvent)
        {
            WaitHandle hnd = ((IWaitHandleProvider)oneEvent).WaitHandle;
            bool result = hnd.WaitOne();
            if (result)
            {
                return (WaitResult.Object_0);
            }
            else
            {
                return (WaitResult.Abandoned_0);
            }
        }

        public WaitResult WaitOne(IResetEvent oneEvent, int timeOutMs)
        {
            WaitHandle hnd = ((IWaitHandleProvider)oneEvent).WaitHandle;
            // Timeout.Infinite waits indefinitely; a false result means the timeout elapsed and
            // maps to TimeOut.
            bool result = hnd.WaitOne(timeOutMs, false);
            if (result)
            {
                return (WaitResult.Object_0);
            }
            else
            {
                return (WaitResult.TimeOut);
            }
        }

        public WaitResult WaitAny(IResetEvent[] events, int timeOutMs)
        {
            WaitHandle[] waitObjects = new WaitHandle[events.Length];
            for (int x = 0; x < waitObjects.Length; x++)
            {
                waitObjects[x] = ((IWaitHandleProvider)events[x]).WaitHandle;
            }

            // exitContext true leaves the synchronization context during the wait. A signalled
            // index is cast directly to WaitResult, so index 2 becomes the enum value 2;
            // WaitTimeout maps to TimeOut.
            int result = WaitHandle.WaitAny(waitObjects, timeOutMs, true);
            if (result == WaitHandle.WaitTimeout)
            {
                return (WaitResult.TimeOut);
            }
            else if (result > WaitAbandoned)
            {
                return (WaitResult.Abandoned_0 + (result - WaitAbandoned));
            }

            return (WaitResult)result;
        }

        public WaitResult WaitAny(IResetEvent[] events)
        {
            WaitHandle[] waitObjects = new WaitHandle[events.Length];
            for (int x = 0; x < waitObjects.Length; x++)
            {
                waitObjects[x] = ((IWaitHandleProvider)events[x]).WaitHandle;
            }

            // Waits without a timeout and applies the same index-to-WaitResult mapping as the
            // timed overload.
            int result = WaitHandle.WaitAny(waitObjects);
            if (result == WaitHandle.WaitTimeout)
            {
                return (WaitResult.TimeOut);
            }
            else if (result > WaitAbandoned)
            {
                return (WaitResult.Abandoned_0 + (result - WaitAbandoned));
            }

            return (WaitResult)result;
        }
        #endregion
    }
}
