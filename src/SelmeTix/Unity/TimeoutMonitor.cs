using System;
using SelmeTix.Algorithm;

namespace SelmeTix.Unity
{
    /// <summary>
    /// Deadlines on scaled time, polled by CheckTimeouts (not updated each frame). A check scans at
    /// most once per interval and fires, in deadline order, every item whose time has passed.
    /// </summary>
    public class TimeoutMonitor<T>
    {
        private struct Entry
        {
            public float Deadline;
            public T Item;
        }

        private readonly PriorityQueue<Entry> _queue;
        private readonly float _interval;
        private readonly Action<T> _onTimeout;
        private float _lastCheck = float.NegativeInfinity;

        public TimeoutMonitor(int initSize, float interval, Action<T> onTimeout)
        {
            _queue = new PriorityQueue<Entry>(initSize, CompareDeadline);
            _interval = interval;
            _onTimeout = onTimeout;
        }

        private static int CompareDeadline(ref Entry x, ref Entry y) => x.Deadline.CompareTo(y.Deadline);

        public void Add(T item, float timeout)
        {
            _queue.Push(new Entry { Deadline = UnityEngine.Time.time + timeout, Item = item });
        }

        public void CheckTimeouts()
        {
            var now = UnityEngine.Time.time;
            if (now - _lastCheck < _interval) return;

            _lastCheck = now;
            while (_queue.Count > 0 && _queue.Peak.Deadline <= now)
            {
                _onTimeout(_queue.Pop().Item);
            }
        }

        public void ForceAllTimeout()
        {
            while (_queue.Count > 0)
            {
                _onTimeout(_queue.Pop().Item);
            }
        }

        public void Clear()
        {
            _queue.Clear();
        }
    }
}
