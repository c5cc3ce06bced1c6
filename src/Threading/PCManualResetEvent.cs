/*
 * Wraps a ManualResetEvent behind IResetEvent with the same WaitResult mapping as
 * PCAutoResetEvent, and exposes the raw handle for EventFactory's waits.
 */
using System.Threading;

namespace MelbeMex.Sys.Threading
{
    public class PCManualResetEvent : IResetEvent, IWaitHandleProvider
    {
        private ManualResetEvent _event = null;

        public PCManualResetEvent(bool initialState)
        {
            _event = new ManualResetEvent(initialState);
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
        /// Once Set, the event stays signalled and every wait returns Object_0 until Reset is
        /// called; an elapsed timeout maps to TimeOut.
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
        /// Returns the wrapped event itself, so Set and Reset made here are seen by waits on this
        /// handle.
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
