using System.Collections.Concurrent;

namespace Torrozo.Core.Util
{
    /// <summary>
    /// A thread-safe FIFO of at most capacity items; a full queue drops its oldest item.
    /// </summary>
    public class FixSizeQueue<T>
    {
        private readonly ConcurrentQueue<T> _queue = new ConcurrentQueue<T>();
        private readonly int _capacity;

        public FixSizeQueue(int capacity)
        {
            _capacity = capacity;
        }

        public void Enqueue(T item)
        {
            _queue.Enqueue(item);
            T dropped;
            while (_queue.Count > _capacity && _queue.TryDequeue(out dropped))
            {
            }
        }

        public bool TryDequeue(out T item)
        {
            return _queue.TryDequeue(out item);
        }
    }
}
