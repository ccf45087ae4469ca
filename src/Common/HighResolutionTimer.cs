/*
 * Raises Elapsed repeatedly on a dedicated background thread at highest priority, every Interval
 * milliseconds as measured by a Stopwatch. Start creates the thread once; Stop clears the volatile
 * running flag and, unless told otherwise, waits for the thread to exit. The loop waits for each
 * deadline by sleeping or spinning depending on how much time remains.
 */
using System;
using System.Diagnostics;
using System.Threading;

namespace Ixviro.Common
{
    public class HighResolutionTimerElapsedEventArgs : EventArgs
    {
    }

    public class HighResolutionTimer
    {
        /// <summary>
        /// Milliseconds. It is volatile so a new value applies from the next tick without locking.
        /// </summary>
        private volatile float _Interval = 1f;
        private volatile bool _IsRunning;
        private Thread _Thread;

        public event EventHandler<HighResolutionTimerElapsedEventArgs> Elapsed;

        public float Interval
        {
            get { return _Interval; }
            set { _Interval = value; }
        }

        public bool IsRunning
        {
            get { return _IsRunning; }
        }

        public void Start()
        {
            if (_IsRunning)
                return;
            _IsRunning = true;
            _Thread = new Thread(ExecuteTimer) { IsBackground = true, Priority = ThreadPriority.Highest };
            _Thread.Start();
        }

        public void Stop(bool p_JoinThread = true)
        {
            _IsRunning = false;
            // Skips the join when Stop is called from inside an Elapsed handler, because a thread
            // joining itself would block forever.
            if (p_JoinThread && _Thread != null && Thread.CurrentThread != _Thread)
                _Thread.Join();
        }

        private void ExecuteTimer()
        {
            Stopwatch stopwatch = Stopwatch.StartNew();
            double nextTrigger = 0;
            while (_IsRunning)
            {
                // Deadlines build up from the start instead of from the last handler's end, so a
                // slow handler does not shift the schedule. After an overrun, ticks fire back to
                // back until they catch up. For example, with interval 5 and a 12 ms handler, the
                // ticks due at 10 and 15 fire at once.
                nextTrigger += _Interval;
                while (true)
                {
                    double remaining = nextTrigger - stopwatch.Elapsed.TotalMilliseconds;
                    if (remaining <= 0)
                        break;
                    // Spins when less than 1 ms remains, sleeps 1 ms under 15 ms, and sleeps 10 ms
                    // otherwise. The loop then re-checks the clock.
                    if (remaining < 1)
                        Thread.SpinWait(10);
                    else if (remaining < 15)
                        Thread.Sleep(1);
                    else
                        Thread.Sleep(10);
                    if (!_IsRunning)
                        return;
                }
                // Handlers run on the timer thread, not on the UI thread.
                Elapsed?.Invoke(this, new HighResolutionTimerElapsedEventArgs());
            }
        }
    }
}
