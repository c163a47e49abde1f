using System.Diagnostics;

namespace Torrozo.Core.Util
{
    /// <summary>
    /// A stopwatch with a total time in milliseconds; Start(0) makes a plain stopwatch.
    /// </summary>
    public class DeviceTimer
    {
        private readonly Stopwatch _watch = new Stopwatch();
        private double _total;

        public void Start(double totalMs)
        {
            _total = totalMs;
            _watch.Restart();
        }

        /// <summary>
        /// Keeps the original start instant and replaces the total.
        /// </summary>
        public void Restart(double totalMs)
        {
            _total = totalMs;
            if (!_watch.IsRunning)
                _watch.Start();
        }

        public bool IsIdle()
        {
            return !_watch.IsRunning;
        }

        public bool IsTimeout()
        {
            return _watch.IsRunning && GetElapseTime() >= _total;
        }

        public double GetElapseTime()
        {
            return _watch.Elapsed.TotalMilliseconds;
        }

        public double GetTotalTime()
        {
            return _total;
        }
    }
}
