/*
 * Checks the event wrappers made by EventFactory and the blocking EventQueue, using real threads
 * and short timeouts. WaitAny returns the index of the signalled event and WaitOne returns
 * WaitResult.Object_0; both give WaitResult.TimeOut when nothing is signalled. EventQueue.Dequeue
 * with a timeout returns the type's default when nothing arrives, and blocks when given no
 * timeout. After Dispose it still hands out queued items, but a reader already waiting gets
 * ObjectDisposedException.
 */
using System;
using System.Diagnostics;
using System.Threading;
using MelbeMex.Sys.Threading;
using Xunit;

namespace MelbeMex.Sys.Tests
{
    public class EventTests
    {
        /// <summary>
        /// Upper bound in milliseconds for waits that should succeed at once; only a hang would use
        /// it all up.
        /// </summary>
        private const int Patience = 10000;

        [Fact]
        public void WaitAnyGivesTheSignalledIndexOrTimeOut()
        {
            IEventFactory factory = new EventFactory();
            IResetEvent[] events =
            {
                factory.CreateAutoResetEvent(false),
                factory.CreateManualResetEvent(false),
                factory.CreateAutoResetEvent(false)
            };

            events[2].Set();
            // The index comes back as a WaitResult cast to int. Waiting also clears the auto
            // event, so the next call finds nothing set and times out.
            Assert.Equal(2, (int)factory.WaitAny(events, Patience));
            Assert.Equal(WaitResult.TimeOut, factory.WaitAny(events, 50));
            events[1].Set();
            // The manual event wakes WaitAny even without a timeout argument.
            Assert.Equal(1, (int)factory.WaitAny(events));
        }

        [Fact]
        public void AutoEventReleasesOneWaitButManualEventStaysSetUntilReset()
        {
            IEventFactory factory = new EventFactory();
            IResetEvent auto = factory.CreateAutoResetEvent(true);
            IResetEvent manual = factory.CreateManualResetEvent(true);

            // Created already set, the auto event lets one wait through and is cleared by it,
            // whether the wait goes through the factory or the event itself.
            Assert.Equal(WaitResult.Object_0, factory.WaitOne(auto, 0));
            Assert.Equal(WaitResult.TimeOut, auto.WaitOne(50));
            auto.Set();
            Assert.Equal(WaitResult.Object_0, auto.WaitOne());
            Assert.Equal(WaitResult.TimeOut, factory.WaitOne(auto, 50));

            // The manual event lets any number of waits through until Reset.
            Assert.Equal(WaitResult.Object_0, factory.WaitOne(manual));
            Assert.Equal(WaitResult.Object_0, manual.WaitOne(0));
            manual.Reset();
            Assert.Equal(WaitResult.TimeOut, factory.WaitOne(manual, 50));
            Assert.Equal(WaitResult.TimeOut, manual.WaitOne(50));
        }

        [Fact]
        public void EventQueueDequeueBlocksUntilEnqueueTimesOutAndThrowsAfterDispose()
        {
            EventQueue<string> queue = new EventQueue<string>();
            Thread producer = new Thread(() =>
            {
                Thread.Sleep(100);
                queue.Enqueue("fare");
            });
            producer.Start();
            Assert.Equal("fare", queue.Dequeue(Patience));
            producer.Join();

            Stopwatch clock = Stopwatch.StartNew();
            Assert.Null(queue.Dequeue(200));
            // Allows 50 ms below the requested 200 ms for timer slack, while still proving that
            // Dequeue actually waited.
            Assert.True(clock.ElapsedMilliseconds >= 150, "gave up after " + clock.ElapsedMilliseconds + " ms");

            Exception thrown = null;
            Thread consumer = new Thread(() =>
            {
                try
                {
                    queue.Dequeue();
                }
                catch (Exception e)
                {
                    thrown = e;
                }
            });
            // A background thread, so a consumer stuck in Dequeue cannot keep the test process
            // alive.
            consumer.IsBackground = true;
            consumer.Start();
            // The pause gives the consumer time to block in Dequeue before Dispose wakes it.
            Thread.Sleep(100);
            queue.Dispose();
            Assert.True(consumer.Join(Patience));
            Assert.IsType<ObjectDisposedException>(thrown);
        }

        [Fact]
        public void EventQueueIsFifoRearmsWhenEmptiedAndDrainsAfterDispose()
        {
            EventQueue<int> queue = new EventQueue<int>();
            queue.Enqueue(1);
            queue.Enqueue(2);
            queue.Enqueue(3);
            Assert.Equal(1, queue.Dequeue(0));
            // Clear drops 2 and 3, so the next timed wait finds nothing and returns 0.
            queue.Clear();
            Assert.Equal(0, queue.Dequeue(50));

            queue.Enqueue(4);
            queue.Enqueue(5);
            Assert.Equal(4, queue.Dequeue(0));
            Assert.Equal(5, queue.Dequeue(0));
            // Once drained, the queue stops signalling, so both an immediate and a timed Dequeue
            // return 0.
            Assert.Equal(0, queue.Dequeue(0));
            Assert.Equal(0, queue.Dequeue(50));

            queue.Enqueue(6);
            queue.Dispose();
            // Dispose leaves queued items readable, so Dequeue without a timeout returns 6 instead
            // of throwing.
            Assert.Equal(6, queue.Dequeue());
        }
    }
}
