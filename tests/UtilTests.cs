/*
 * Tests three utilities from Torrozo.Core.Util against real time with Thread.Sleep: DeviceTimer as
 * a stopwatch and as a countdown, R_TRIG as a rising-edge detector, and PeriodicJob as a repeating
 * background job. The sleeps leave a margin of tens of milliseconds over each time limit.
 */
using System.Threading;
using Torrozo.Core.Util;
using Xunit;

namespace Triton160.Tests
{
    public class UtilTests
    {
        [Fact]
        public void TimerStartedWithZeroIsAStopwatchAndWithATimeRunsOut()
        {
            var idle = new DeviceTimer();
            Assert.True(idle.IsIdle());

            var stopwatch = new DeviceTimer();
            var timer = new DeviceTimer();
            stopwatch.Start(0);
            timer.Start(100);
            Assert.False(timer.IsIdle());
            Assert.False(timer.IsTimeout());
            // Sleeping 150 ms against the 100 ms limit leaves a 50 ms margin for the timeout. The
            // stopwatch started with 0 must also show at least the full sleep.
            Thread.Sleep(150);
            Assert.True(timer.IsTimeout());
            Assert.True(stopwatch.GetElapseTime() >= 150);

            // Restart keeps the start instant and only moves the end.
            timer.Restart(timer.GetTotalTime() + 10000);
            Assert.False(timer.IsTimeout());
            Assert.True(timer.GetElapseTime() >= 150);
        }

        [Fact]
        public void RisingEdgeFiresOnceUntilReset()
        {
            var trigger = new R_TRIG();
            trigger.CLK = true;
            Assert.True(trigger.Q);
            // CLK stays true here, so this is no new edge and Q goes false.
            trigger.CLK = true;
            Assert.False(trigger.Q);

            // After RST, the next true on CLK counts as a rising edge again.
            trigger.RST = true;
            trigger.CLK = true;
            Assert.True(trigger.Q);
        }

        [Fact]
        public void PeriodicJobStopsWhenTheJobReturnsFalseOrOnStop()
        {
            int once = 0;
            new PeriodicJob(10, () => { once++; return false; }, "once", true, true);

            int count = 0;
            // Interlocked is used because the job increments count on another thread while the
            // test reads it.
            var job = new PeriodicJob(10, () => { Interlocked.Increment(ref count); return true; }, "loop", true, true);
            Thread.Sleep(200);
            job.Stop();
            // Waiting 50 ms lets a run already in progress finish before the snapshot. The next
            // 100 ms must then add no runs.
            Thread.Sleep(50);
            int stopped = count;
            Thread.Sleep(100);

            Assert.Equal(1, once);
            Assert.True(stopped > 1);
            Assert.Equal(stopped, count);
        }
    }
}
