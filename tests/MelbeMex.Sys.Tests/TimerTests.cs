/*
 * Exercises three timer types with short real delays. Each test waits on a ManualResetEvent for
 * the expected callback, then sometimes sleeps longer to catch callbacks that must not come.
 * CookieTimer and ResponseTimer keep one pending timeout per cookie: setting a cookie again
 * replaces its timeout and data, clearing it removes the timeout, and a throwing handler must not
 * stop later timeouts. DelayedExecute calls back a fixed delay after Set, and its third
 * constructor argument decides whether Reset restarts or stops the countdown.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using MelbeMex.Sys.Threading;
using Xunit;

namespace MelbeMex.Sys.Tests
{
    public class TimerTests
    {
        /// <summary>
        /// Upper bound in milliseconds for each wait. A passing run returns long before it, so this
        /// only limits how long a broken timer can hang a test.
        /// </summary>
        private const int Patience = 10000;

        [Fact]
        public void CookieTimerFiresOnceWithCookieAndDataAndClearTimerStopsIt()
        {
            ConcurrentQueue<string> fired = new ConcurrentQueue<string>();
            ManualResetEvent done = new ManualResetEvent(false);
            CookieTimer timer = new CookieTimer();
            try
            {
                // An anonymous method rather than a lambda, because the handler's data parameter
                // is passed by ref.
                timer.CookieTimedOut += delegate(object cookie, ref object data)
                {
                    fired.Enqueue(cookie + "=" + data);
                    done.Set();
                };
                timer.SetTimer("cancelled", "x", 100);
                // Setting "fare" twice leaves only the latest timeout and data: the 60-second
                // timeout is replaced by 150 ms with "new".
                timer.SetTimer("fare", "old", 60000);
                timer.SetTimer("fare", "new", 150);
                // Cleared before its 100 ms elapse, so it must never fire.
                timer.ClearTimer("cancelled");

                Assert.True(done.WaitOne(Patience));
                // Extra time for any cleared or replaced timeout to fire wrongly before the queue
                // is checked.
                Thread.Sleep(300);
                Assert.Equal(new[] { "fare=new" }, fired.ToArray());
                // The cookie is released once its timeout has fired.
                Assert.False(timer.CookieInUse("fare"));
            }
            finally
            {
                timer.Dispose();
            }
        }

        [Fact]
        public void CookieTimerFiresEarliestFirstAndOutlivesAThrowingHandler()
        {
            ConcurrentQueue<object> order = new ConcurrentQueue<object>();
            ManualResetEvent done = new ManualResetEvent(false);
            CookieTimer timer = new CookieTimer();
            try
            {
                timer.CookieTimedOut += delegate(object cookie, ref object data)
                {
                    order.Enqueue(cookie);
                    if ("early".Equals(cookie))
                    {
                        throw new InvalidOperationException("handler fault");
                    }
                    done.Set();
                };
                // Set in the opposite order to their due times, so firing order must follow due
                // time, not insertion order.
                timer.SetTimer("late", null, 700);
                timer.SetTimer("early", null, 100);

                // done is set only for "late", which proves the exception thrown for "early" did
                // not stop the timer.
                Assert.True(done.WaitOne(Patience));
                Assert.Equal(new object[] { "early", "late" }, order.ToArray());
            }
            finally
            {
                timer.Dispose();
            }
        }

        [Fact]
        public void ResponseTimerReportsTimeOutOnceWithCookieAndDataAndClearTimerStopsIt()
        {
            ConcurrentQueue<string> fired = new ConcurrentQueue<string>();
            ManualResetEvent done = new ManualResetEvent(false);
            // Cookies here are boxed integers, and ClearTimer(7) and GetData(8) rely on them
            // matching by value.
            using (ResponseTimer timer = new ResponseTimer(new EventFactory()))
            {
                timer.ResponseTimedOut += (cookie, data) =>
                {
                    fired.Enqueue(cookie + "=" + data);
                    done.Set();
                };
                timer.SetTimer(7, "cancelled", 100);
                timer.SetTimer(8, "reply", 150);
                // Only 7 is cleared, so 8 must report once, with its data.
                timer.ClearTimer(7);

                Assert.True(done.WaitOne(Patience));
                Thread.Sleep(300);
                Assert.Equal(new[] { "8=reply" }, fired.ToArray());
                // Once cookie 8 has timed out, it has no stored data.
                Assert.Null(timer.GetData(8));
            }
        }

        [Fact]
        public void ResponseTimerHandlerMayRearmItsCookieAndItsExceptionIsReported()
        {
            List<object> seen = new List<object>();
            Exception reported = null;
            ManualResetEvent done = new ManualResetEvent(false);
            using (ResponseTimer timer = new ResponseTimer(new EventFactory()))
            {
                // The test expects the exception from a ResponseTimedOut handler to reach
                // ExceptionThrown.
                timer.ExceptionThrown += ex => reported = ex;
                timer.ResponseTimedOut += (cookie, data) =>
                {
                    seen.Add(data);
                    if (seen.Count == 1)
                    {
                        // Rearming the same cookie from inside the handler must take effect even
                        // though the handler throws straight after.
                        timer.SetTimer(cookie, "second", 50);
                        throw new InvalidOperationException("first failed");
                    }
                    done.Set();
                };
                timer.SetTimer("job", "first", 50);

                // done is set only by the second timeout; by then, reported holds the first
                // handler's exception.
                Assert.True(done.WaitOne(Patience));
                Assert.Equal(new object[] { "first", "second" }, seen);
                Assert.Equal("first failed", reported.Message);
            }
        }

        [Fact]
        public void DelayedExecuteCallsBackAfterItsDelayAndResetRestartsIt()
        {
            object sender = null;
            object state = null;
            long firedAt = -1;
            Stopwatch sinceReset = new Stopwatch();
            ManualResetEvent done = new ManualResetEvent(false);
            // 1000 ms delay, "booking 17" handed back as the callback state, and false so that
            // Reset restarts the countdown instead of stopping it.
            using (DelayedExecute delayed = new DelayedExecute(1000, "booking 17", false))
            {
                delayed.CallBack += (s, st) =>
                {
                    sender = s;
                    state = st;
                    firedAt = sinceReset.ElapsedMilliseconds;
                    done.Set();
                };
                delayed.Set();
                // Resetting 150 ms into the countdown: if Reset did not restart it, the callback
                // would come about 850 ms after the reset, below the 900 required below.
                Thread.Sleep(150);
                sinceReset.Start();
                delayed.Reset();

                Assert.True(done.WaitOne(Patience));
                // 900 rather than 1000 leaves 100 ms of slack for timer resolution.
                Assert.True(firedAt >= 900, "fired " + firedAt + " ms after Reset");
                Assert.Same(delayed, sender);
                Assert.Equal("booking 17", state);
            }
        }

        [Fact]
        public void DelayedExecuteWithResetStopIsHeldByResetUntilSetAgain()
        {
            ManualResetEvent done = new ManualResetEvent(false);
            // true makes Reset stop the countdown rather than restart it.
            using (DelayedExecute delayed = new DelayedExecute(100, null, true))
            {
                delayed.CallBack += (s, st) => done.Set();
                delayed.Set();
                delayed.Reset();
                // Four times the 100 ms delay passes with no callback, so Reset held it.
                Assert.False(done.WaitOne(400));

                // Set starts the countdown again, and the callback follows.
                delayed.Set();
                Assert.True(done.WaitOne(Patience));
            }
        }
    }
}
