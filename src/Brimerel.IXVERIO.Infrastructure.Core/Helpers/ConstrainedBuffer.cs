/*
 * Collects items in a queue under a lock and hands them back in batches. Add returns a copy of all
 * queued items and empties the queue once the count reaches the threshold; otherwise it returns
 * null. GetAndClearBuffer drains whatever remains. TotalCount counts every item ever added.
 */
using System.Collections.Generic;
using Microsoft.Extensions.Logging;

namespace Brimerel.IXVERIO.Infrastructure.Core.Helpers
{
    public sealed class ConstrainedBuffer<T>
    {
        private readonly ILogger logger;
        private readonly int constrainThreshold;

        private readonly Queue<T> buffer;

        public ConstrainedBuffer(int constrainThreshold = 2000, ILogger logger = null)
        {
            this.constrainThreshold = constrainThreshold;
            buffer = new Queue<T>(constrainThreshold);
            this.logger = logger;
        }

        public int RemainingBufferCount
        {
            get
            {
                lock (buffer)
                {
                    return buffer.Count;
                }
            }
        }

        public Queue<T> GetAndClearBuffer()
        {
            lock (buffer)
            {
                var clonedQueue = new Queue<T>(buffer);
                buffer.Clear();
                return clonedQueue;
            }
        }

        public int TotalCount { get; private set; }

        public IEnumerable<T> Add(T item)
        {
            lock (buffer)
            {
                buffer.Enqueue(item);
                TotalCount++;

                // With a threshold of 2000, the 2000th Add returns all 2000 items and later Adds
                // start a new batch. A threshold of 0 or 1 makes every Add return a batch.
                if (buffer.Count >= constrainThreshold)
                {
                    var clonedQueue = new Queue<T>(buffer);
                    buffer.Clear();
                    return clonedQueue;
                }

                return null;
            }
        }
    }
}
