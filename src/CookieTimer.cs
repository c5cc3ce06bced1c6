using System;
using System.Collections;
using System.Threading;

namespace MelbeMex.Sys
{
    /// <summary>
    /// Runs one background thread that waits for the nearest expiry and raises CookieTimedOut once
    /// per expired cookie; each cookie has at most one pending timer.
    /// </summary>
    public class CookieTimer : IDisposable
    {
        public delegate void CookieTimerEvent(object cookie, ref object data);

        public event CookieTimerEvent CookieTimedOut;

        protected class CookieExpireTime
        {
            public CookieExpireTime(object cookie, object data, int expireMilliseconds)
            {
                Cookie = cookie;
                Data = data;
                ExpireMilliseconds = expireMilliseconds;
            }
            /// <summary>
            /// How long (in milliseconds) is left before the cookie expires.
            /// Negative value means it has expired that many milliseconds ago.
            /// </summary>
            /// <param name="compareTime"></param>
            /// <returns></returns>
            public int MillisecondsBeforeExpiry(int compareTime)
            {
                // Expiry is held as an Environment.TickCount value, so for example expiry 5000
                // against tick 4200 gives 800 ms left, and against 5300 gives -300.
                return ExpireMilliseconds - compareTime;
            }
            public object Cookie;
            public object Data;
            public int ExpireMilliseconds;
        }
        protected Hashtable _cookieTimers = new Hashtable();
        protected object _lockObj = new object();

        public CookieTimer()
        {
            _responseEvent = new AutoResetEvent(false);
            _cookieTimerThread = new Thread(CookieTimerThread);
            _cookieTimerThread.IsBackground = true;
            _cookieTimerThread.Start();
        }

        private void CookieTimerThread()
        {
            CookieExpireTime nextToExpire;
            bool eventSignalled;
            int waitTimeoutMilliseconds;

            do
            {
                nextToExpire = null;
                lock (_lockObj)
                {
                    // Passing the other entry's expiry time as compareTime makes the result
                    // negative when this entry expires earlier, so the loop keeps the earliest
                    // one.
                    foreach (CookieExpireTime cet in _cookieTimers.Values)
                    {
                        // Remember the nearest to expire
                        if (nextToExpire == null ||
                            cet.MillisecondsBeforeExpiry(nextToExpire.ExpireMilliseconds) < 0)
                        {
                            nextToExpire = cet;
                        }
                    }

                    // Clear the response event before going into the WaitOne loop, unless Dispose
                    // has set it to end the loop.
                    if (!_disposed)
                    {
                        _responseEvent.Reset();
                    }
                }

                eventSignalled = true;
                // Now wait...
                if (nextToExpire != null)
                {
                    waitTimeoutMilliseconds = nextToExpire.MillisecondsBeforeExpiry(
                        Environment.TickCount);

                    if (waitTimeoutMilliseconds > 0)
                    {
                        // A true result means the set changed or Dispose ran, so the loop rescans;
                        // only a real timeout falls through to expiry.
                        eventSignalled = _responseEvent.WaitOne(
                            waitTimeoutMilliseconds, false);

                    }
                    else
                    {
                        // Means we have a timeout already!
                        eventSignalled = false;
                    }

                }
                else
                {
                    _responseEvent.WaitOne();
                }

                // If the response event was not signalled, then the cookie has timed-out
                if (!eventSignalled)
                {
                    lock (_lockObj)
                    {
                        // SetTimer or ClearTimer may have replaced or removed the entry since the
                        // wait ended; then the loop rescans instead.
                        if (_cookieTimers[nextToExpire.Cookie] != nextToExpire)
                        {
                            continue;
                        }
                        // The entry is removed before the handler runs, so the handler may call
                        // SetTimer with the same cookie to start a new timer.
                        _cookieTimers.Remove(nextToExpire.Cookie);
                    }

                    // Fire the event
                    try
                    {
                        if (CookieTimedOut != null)
                        {
                            // Data is passed by reference, but the entry is already out of the
                            // table, so a new value set by the handler is not stored anywhere.
                            CookieTimedOut(nextToExpire.Cookie, ref nextToExpire.Data);
                        }
                    }
                    catch (Exception e)
                    {
                        // The message is built but not used, so a handler exception never stops
                        // the timer thread.
                        string message = "";
                        if (e.InnerException != null)
                        {
                            message = e.InnerException.ToString();
                        }
                        message = message + " | " + e.ToString();
                    }
                }
            } while (!_disposed);
            lock (_lockObj)
            {
                _responseEvent.Close();
            }
        }

        public void Dispose()
        {
            // If not there, exit now, otherwise set it
            if (_disposed)
            {
                return;
            }


            // Setting the event wakes the thread from an untimed wait so it can see the flag and
            // leave the loop; a later Dispose call returns at once. The lock keeps the thread's
            // Reset from clearing it.
            lock (_lockObj)
            {
                _disposed = true;
                _responseEvent.Set();
            }
        }

        // Please, don't add a destructor, all discussions indicate it is not really necessary
        // and most agree that it is not recommended to add destructor methods

        public void SetTimer(object cookie, object data, int millisecondTimeOut)
        {
            // Environment.TickCount plus the timeout can wrap past int.MaxValue; the subtraction
            // in MillisecondsBeforeExpiry wraps the same way, so short waits still work.
            lock (_lockObj)
            {
                // Since its an open hash table move what ever is in the
                // slot to here
                _cookieTimers[cookie] = new CookieExpireTime(cookie, data,
                    Environment.TickCount + millisecondTimeOut);

                // Signal the thread as there is a new cookie to deal with
                _responseEvent.Set();
            }
        }

        public void ClearTimer(object cookie)
        {
            // Find the cookie in the list and remove it.
            lock (_lockObj)
            {
                if (_cookieTimers.ContainsKey(cookie))
                {
                    // Remove the cookie
                    _cookieTimers.Remove(cookie);

                    // Signal the I/O thread
                    _responseEvent.Set();
                }
            }
        }

        public int Length
        {
            get
            {
                // Count is read without the lock, so the value may be stale while the timer thread
                // or other callers change the table.
                return _cookieTimers.Count;
            }
        }

        public bool CookieInUse(object cookie)
        {
            bool found = false;
            lock (_lockObj)
            {
                found = _cookieTimers.ContainsKey(cookie);
            }
            return found;
        }

        public object GetCookieData(object cookie)
        {
            object cookieData = null;
            lock (_lockObj)
            {
                if (_cookieTimers.ContainsKey(cookie))
                {
                    // Returns null both for an unknown cookie and for a cookie stored with null
                    // data.
                    cookieData = ((CookieExpireTime)_cookieTimers[cookie]).Data;
                }
            }
            return cookieData;
        }

        private Thread _cookieTimerThread;
        private AutoResetEvent _responseEvent;
        private bool _disposed = false;
    }
}
