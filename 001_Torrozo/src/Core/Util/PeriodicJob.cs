using System;
using System.Threading;
using Torrozo.Core.RT.Log;

namespace Torrozo.Core.Util
{
    /// <summary>
    /// Runs job every period on its own thread while the job returns true and Stop is not called.
    /// An exception from the job is logged and the job goes on.
    /// </summary>
    public class PeriodicJob
    {
        private readonly int _period;
        private readonly Func<bool> _job;
        private readonly ManualResetEvent _stop = new ManualResetEvent(false);

        public PeriodicJob(int periodMs, Func<bool> job, string name, bool startNow, bool isBackground)
        {
            _period = periodMs;
            _job = job;
            var thread = new Thread(Loop) { Name = name, IsBackground = isBackground };
            if (startNow)
                thread.Start();
        }

        public void Stop()
        {
            _stop.Set();
        }

        private void Loop()
        {
            while (!_stop.WaitOne(_period))
            {
                try
                {
                    if (!_job())
                        return;
                }
                catch (Exception ex)
                {
                    LOG.Write(ex);
                }
            }
        }
    }
}
