using System;
using System.Collections;
using System.Threading;

namespace MelbeMex.Sys.Threading
{
    /// <summary>
    /// Timer that interacts with an object to provide single response time out facilities.
    /// </summary>
    public class ResponseTimer : IDisposable
    {
        #region CookieExpireTime
        /// <summary>
        /// Expiry is an absolute tick count in milliseconds. For example, SetTimer at tick 1000
        /// with 500 gives ExpireMilliseconds 1500.
        /// </summary>
        private class CookieExpireTime
        {
            public Object Cookie;
            public Object Data;
            public int ExpireMilliseconds;

            public CookieExpireTime(Object cookie, Object data, int expireMilliseconds)
            {
                Cookie = cookie;
                Data = data;
                ExpireMilliseconds = expireMilliseconds;
            }

            /// <summary>
            /// Negative once compareTime is past expiry. Comparing by subtraction keeps ordering
            /// correct across a tick-count wrap.
            /// </summary>
            public int MillisecondsBeforeExpiry(int compareTime)
            {
                return (ExpireMilliseconds - compareTime);
            }
        }
        #endregion

        #region ResponseTimerEvent
        /// <summary>
        /// Delegate to notify a response has timed out.
        /// </summary>
        /// <param name="cookie">The cookie that has timed out</param>
        /// <param name="data">The data associated with the cookie</param>
        public delegate void ResponseTimerEvent(Object cookie, Object data);
        #endregion

        public event ResponseTimerEvent ResponseTimedOut;
        public event ExceptionThrownEvent ExceptionThrown;

        private Hashtable _responseTimers = new Hashtable();
        private object _lockObj = new object();
        private Thread _responseTimerThread = null;
        private IResetEvent _responseEvent = null;
        private bool _disposed = false;

        /// <summary>
        /// Initializes an instance of the ResponseTimer class.
        /// </summary>
        /// <param name="eventFactory"></param>
        public ResponseTimer(IEventFactory eventFactory)
        {
            // The thread starts in the constructor and is a foreground thread. It keeps running
            // until Dispose.
            _responseEvent = eventFactory.CreateAutoResetEvent(false);
            _responseTimerThread = new Thread(responseTimerThread);
            _responseTimerThread.Start();
        }

        private void responseTimerThread()
        {
            do
            {
                try
                {
                    CookieExpireTime next = null;

                    // find the next time to execute
                    lock (_lockObj)
                    {
                        // Picks the entry with the earliest expiry by linear scan. Timers are held
                        // in a Hashtable keyed by cookie.
                        foreach (CookieExpireTime cookie in _responseTimers.Values)
                        {
                            if ((next == null) || ((cookie.MillisecondsBeforeExpiry(next.ExpireMilliseconds)) < 0))
                            {
                                next = cookie;
                            }
                        }
                        // Reset under the same lock as the scan. A SetTimer or ClearTimer after
                        // this point sets the event again, so the wait ends early and the scan
                        // repeats. An event set by Dispose is kept, so the loop ends.
                        if (!_disposed)
                        {
                            _responseEvent.Reset();
                        }
                    }

                    WaitResult result = WaitResult.Object_0;
                    if (next != null)
                    {
                        // Expiry at or before now fires at once without waiting.
                        int timeout = next.MillisecondsBeforeExpiry(Win32.GetTickCount());
                        if (timeout > 0)
                        {
                            result = _responseEvent.WaitOne(timeout);
                        }
                        else
                        {
                            result = WaitResult.TimeOut;
                        }
                    }
                    else
                    {
                        _responseEvent.WaitOne();
                    }

                    if (result == WaitResult.TimeOut)
                    {
                        lock (_lockObj)
                        {
                            // SetTimer or ClearTimer may have replaced or removed the entry since
                            // the wait ended; then the loop rescans instead.
                            if (_responseTimers[next.Cookie] != next)
                            {
                                continue;
                            }
                            // Removed before the callback runs, and the callback runs outside the
                            // lock. This lets handlers call SetTimer or ClearTimer without
                            // deadlock.
                            _responseTimers.Remove(next.Cookie);
                        }

                        try
                        {
                            if (ResponseTimedOut != null)
                            {
                                ResponseTimedOut(next.Cookie, next.Data);
                            }
                        }
                        catch (Exception e)
                        {
                            try
                            {
                                if (ExceptionThrown != null)
                                {
                                    ExceptionThrown(e);
                                }
                            }
                            catch { }
                        }
                    }
                }
                catch { }
            } while (!_disposed);
            lock (_lockObj)
            {
                _responseEvent.Close();
            }
        }

        /// <summary>
        /// Disposes of all the allocated resources.
        /// </summary>
        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }
            // The set event wakes the thread, which then leaves its loop when it checks _disposed
            // and closes the event. The lock keeps the thread's Reset from clearing it.
            lock (_lockObj)
            {
                _disposed = true;

                _responseEvent.Set();
            }
        }

        /// <summary>
        /// Sets a new timeout. 
        /// </summary>
        /// <param name="cookie">The cookie that will be returned on the event.</param>
        /// <param name="data">The data that will be returned on the event.</param>
        /// <param name="millisecondTimeOut">The amount of time before a timeout event will be received.</param>
        public void SetTimer(Object cookie, Object data, int millisecondTimeOut)
        {
            lock (_lockObj)
            {
                // Setting the same cookie again replaces its data and expiry. A null cookie throws
                // from Hashtable.
                _responseTimers[cookie] = new CookieExpireTime(cookie, data, Win32.GetTickCount() + millisecondTimeOut);
                _responseEvent.Set();
            }
        }

        /// <summary>
        /// Clears an existing timeout.
        /// </summary>
        /// <param name="cookie">The cookie associated with a timeout event</param>
        public void ClearTimer(Object cookie)
        {
            lock (_lockObj)
            {
                // The event is only signalled when a timer was actually removed.
                if (_responseTimers.ContainsKey(cookie))
                {
                    _responseTimers.Remove(cookie);
                    _responseEvent.Set();
                }
            }
        }

        /// <summary>
        /// Gets data associated with a pending timeout 
        /// </summary>
        /// <param name="cookie">The cookie to retrieve the data for</param>
        /// <returns>The data, or null if no data / no cookie exists.</returns>
        public object GetData(Object cookie)
        {
            lock (_lockObj)
            {
                CookieExpireTime entry = _responseTimers[cookie] as CookieExpireTime;
                if (entry == null)
                {
                    return (null);
                }
                return (entry.Data);
            }
        }
    }
}
