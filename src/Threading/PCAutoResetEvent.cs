/*
 * Wraps an AutoResetEvent behind IResetEvent, reporting waits as WaitResult values and exposing
 * the raw handle so EventFactory can include it in multi-handle waits.
 */
using System.Threading;

namespace MelbeMex.Sys.Threading
{
    public class PCAutoResetEvent : IResetEvent, IWaitHandleProvider
    {
        private AutoResetEvent _event = null;

        public PCAutoResetEvent(bool initialState)
        {
            _event = new AutoResetEvent(initialState);
        }

        #region IResetEvent Members

        public void Set()
        {
            _event.Set();
        }

        public void Reset()
        {
            _event.Reset();
        }

        public void Close()
        {
            _event.Close();
        }

        public WaitResult WaitOne()
        {
            if (!_event.WaitOne())
            {
                return (WaitResult.TimeOut);
            }
            return (WaitResult.Object_0);
        }

        /// <summary>
        /// A signal releases one waiter and resets automatically; false from the timed wait maps to
        /// TimeOut.
        /// </summary>
        public WaitResult WaitOne(int timeout)
        {
            if (!_event.WaitOne(timeout, false))
            {
                return (WaitResult.TimeOut);
            }
            return (WaitResult.Object_0);

        }

        #endregion

        #region IWaitHandleProvider Members

        /// <summary>
        /// Returns the wrapped event itself, so waits through this handle consume the signal too.
        /// </summary>
        public WaitHandle WaitHandle
        {
            get
            {
                return (_event);
            }
        }
        #endregion
    }
}
