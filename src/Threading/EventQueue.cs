using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;

namespace MelbeMex.Sys.Threading
{
    /// <summary>
    /// Provides a simple threaded queue for an application
    /// </summary>
    public class EventQueue<T> : IDisposable
    {
        /// <summary>
        /// Manual-reset so every blocked consumer wakes. It stays set for as long as the queue
        /// holds items.
        /// </summary>
        private ManualResetEvent _notEmptyEvent = new ManualResetEvent(false);
        private Queue<T> _queue = new Queue<T>();
        private bool _disposed = false;

        /// <summary>
        /// Gets the number of items in the queue
        /// </summary>
        public int Count
        {
            get { return (_queue.Count); }
        }

        /// <summary>
        /// Dequeues a single item from the queue.  This method will block until there is an item in the queue.
        /// </summary>
        /// <returns>The item in the queue</returns>
        public T Dequeue()
        {
            return (Dequeue(Timeout.Infinite));
        }

        /// <summary>
        /// Dequeues a single item from the queue.  This method will block until there is an item in the queue.
        /// </summary>
        /// <param name="millisecondTimeout">The amount of time to wait for an element in the queue</param>
        /// <returns>The item in the queue</returns>
        public T Dequeue(int millisecondTimeout)
        {
            // Loops because another consumer may take the item between the wake-up and the lock. A
            // finite timeout restarts on each pass, so the total wait can exceed it.
            do
            {
                lock (_queue)
                {
                    if (_queue.Count > 0)
                    {
                        T result = _queue.Dequeue();
                        // Reset happens inside the lock so it cannot race with an Enqueue that
                        // would set the event.
                        if (_queue.Count == 0)
                        {
                            _notEmptyEvent.Reset();
                        }

                        return (result);
                    }
                    // A timeout of 0 polls without blocking. default(T) here cannot be told apart
                    // from a queued default value.
                    if (millisecondTimeout == 0)
                    {
                        return (default(T));
                    }
                }
                // Timeout.Infinite waits indefinitely. Any other value is a timeout in
                // milliseconds.
                if (millisecondTimeout == Timeout.Infinite)
                {
                    _notEmptyEvent.WaitOne();
                }
                else if (!_notEmptyEvent.WaitOne(millisecondTimeout, false))
                {
                    return (default(T));
                }
            } while (!_disposed);
            // Reached once disposal wakes a waiter and the queue was empty on the last check.
            throw new ObjectDisposedException("EventQueue");
        }

        /// <summary>
        /// Enqueues an item into the queue.
        /// </summary>
        /// <param name="item">The item to insert</param>
        public void Enqueue(T item)
        {
            lock (_queue)
            {
                _queue.Enqueue(item);
                _notEmptyEvent.Set();
            }
        }

        /// <summary>
        /// Clears all data in the queue
        /// </summary>
        public void Clear()
        {
            lock (_queue)
            {
                _queue.Clear();
                _notEmptyEvent.Reset();
            }
        }

        /// <summary>
        /// Disposes of the queue and all allocated resources
        /// </summary>
        public void Dispose()
        {
            // Sets the event so all blocked Dequeue callers wake, see _disposed and throw. The
            // event handle is not closed.
            _disposed = true;
            if (_notEmptyEvent != null)
            {
                _notEmptyEvent.Set();
            }
        }
    }
}
