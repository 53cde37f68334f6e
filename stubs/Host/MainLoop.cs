// Stand-in for the Android main (UI) thread's looper: work posted with Device.BeginInvokeOnMainThread
// and Forms timers run here, on the console thread, one at a time.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace LandeTec.Host
{
    public sealed class MainLoop
    {
        private readonly object _lock = new object();
        private readonly Queue<Action> _queue = new Queue<Action>();
        private readonly List<Timer> _timers = new List<Timer>();
        private readonly AutoResetEvent _wake = new AutoResetEvent(false);
        private readonly Stopwatch _clock = Stopwatch.StartNew();

        private sealed class Timer
        {
            public long DueMs;
            public long IntervalMs;
            public Func<bool> Callback;
        }

        public MainLoop()
        {
            Thread = Thread.CurrentThread;
        }

        /// <summary>The thread that drains the loop (the console thread).</summary>
        public Thread Thread { get; }

        public bool IsMainThread => Thread.CurrentThread == Thread;

        /// <summary>Time of the last posted work, in loop milliseconds.</summary>
        public long LastActivityMs { get; private set; }

        public long NowMs => _clock.ElapsedMilliseconds;

        public void Post(Action action)
        {
            lock (_lock)
            {
                _queue.Enqueue(action);
                LastActivityMs = NowMs;
            }
            _wake.Set();
        }

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            long ms = Math.Max(1, (long)interval.TotalMilliseconds);
            lock (_lock)
            {
                _timers.Add(new Timer { DueMs = NowMs + ms, IntervalMs = ms, Callback = callback });
            }
            _wake.Set();
        }

        /// <summary>Wakes a waiting loop (new input, a change to look at).</summary>
        public void Wake() => _wake.Set();

        public bool HasQueuedWork
        {
            get { lock (_lock) { return _queue.Count > 0; } }
        }

        /// <summary>Runs the queued work and the due timers; true if anything ran.</summary>
        public bool RunPending()
        {
            bool ran = false;
            while (true)
            {
                Action next = null;
                lock (_lock)
                {
                    if (_queue.Count > 0)
                        next = _queue.Dequeue();
                }
                if (next == null)
                    break;
                next();
                ran = true;
            }

            List<Timer> due = new List<Timer>();
            lock (_lock)
            {
                long now = NowMs;
                foreach (var t in _timers)
                    if (t.DueMs <= now)
                        due.Add(t);
                foreach (var t in due)
                    _timers.Remove(t);
            }
            foreach (var t in due)
            {
                ran = true;
                if (t.Callback())
                {
                    lock (_lock)
                    {
                        t.DueMs = NowMs + t.IntervalMs;
                        _timers.Add(t);
                    }
                }
            }
            return ran;
        }

        /// <summary>Sleeps until work is posted, a timer is due, something wakes the loop, or at most maxMs.</summary>
        public void Wait(int maxMs)
        {
            long wait = maxMs;
            lock (_lock)
            {
                if (_queue.Count > 0)
                    return;
                long now = NowMs;
                foreach (var t in _timers)
                    wait = Math.Min(wait, Math.Max(0, t.DueMs - now));
            }
            if (wait > 0)
                _wake.WaitOne((int)wait);
        }
    }
}
