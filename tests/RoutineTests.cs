/*
 * Drives the sequential routine base class through a small sequence: a wait step, then a
 * three-pass loop around a delay and an execute step. Monitor is polled repeatedly. Each call
 * turns the step result into a break exception, giving RUN, or a fail exception, giving FAIL, and
 * it returns DONE once every step has passed. Start resets the sequence, so one object can be
 * rerun with new settings.
 */
using System;
using System.Diagnostics;
using System.Threading;
using Torrozo.Core.RT.Routine;
using Xunit;

namespace Triton160.Tests
{
    public class RoutineTests
    {
        /// <summary>
        /// Reads the step results the way CommonRoutine's helpers do.
        /// </summary>
        private class Steps : SeqenecRoutine
        {
            /// <summary>
            /// Ready is the wait condition: false keeps waiting, true completes and null makes the
            /// step fail.
            /// </summary>
            public Func<bool?> Ready = () => false;
            /// <summary>
            /// Limit is the wait step's time limit in milliseconds; Executed and Passes count runs
            /// of step 1's and step 4's actions.
            /// </summary>
            public int Limit = 1000, DelayMs, Executed, Passes;
            public Result Last;

            public void Start()
            {
                Reset();
            }

            public Result Monitor()
            {
                try
                {
                    // Item1 is true when the step acted on this call. Item2 then reports DONE,
                    // TIMEOUT or FAIL, and any of these ends this Monitor call.
                    var result = ExecuteAndWait(1, () => ++Executed > 0, Ready, Limit);
                    if (result.Item1)
                    {
                        Last = result.Item2;
                        if (result.Item2 == Result.FAIL || result.Item2 == Result.TIMEOUT)
                            throw new RoutineFaildException();
                        throw new RoutineBreakException();
                    }

                    var loop = Loop(2, () => true, 3);
                    if (loop.Item1 && loop.Item2 == Result.FAIL)
                        throw new RoutineFaildException();
                    var delay = Delay(3, () => true, DelayMs);
                    if (delay.Item1 && delay.Item2 == Result.DONE)
                        throw new RoutineBreakException();
                    Execute(4, () => ++Passes > 0);
                    // EndLoop sends control back to step 2 until the loop count is reached; the
                    // test expects Passes to reach 3.
                    var end = EndLoop(5, () => true);
                    if (end.Item1)
                    {
                        if (end.Item2 == Result.FAIL)
                            throw new RoutineFaildException();
                        throw new RoutineBreakException();
                    }
                }
                catch (RoutineBreakException)
                {
                    return Result.RUN;
                }
                catch (RoutineFaildException)
                {
                    return Result.FAIL;
                }
                return Result.DONE;
            }
        }

        [Fact]
        public void AWaitingStepReportsRunAndTheLoopRepeatsItsDelays()
        {
            var steps = new Steps { DelayMs = 40 };
            steps.Start();
            Assert.Equal(Result.RUN, steps.Monitor());
            Assert.Equal(Result.RUN, steps.Monitor());
            // Two polls ran the action once, so a waiting step does not execute again while it
            // waits.
            Assert.Equal(1, steps.Executed);

            steps.Ready = () => true;
            var watch = Stopwatch.StartNew();
            Result result;
            while ((result = steps.Monitor()) == Result.RUN)
                Thread.Sleep(5);
            Assert.Equal(Result.DONE, result);
            Assert.Equal(3, steps.Passes);
            // Three passes of a 40 ms delay take at least 120 ms.
            Assert.True(watch.ElapsedMilliseconds >= 120);
        }

        [Fact]
        public void CheckComesBeforeTheTimeLimitAndNullOrTimeoutFails()
        {
            var steps = new Steps { Limit = 0, Ready = () => true };
            steps.Start();
            steps.Monitor();
            // A zero limit with a ready condition still gives DONE, so the check comes before the
            // time limit.
            Assert.Equal(Result.DONE, steps.Last);

            steps.Limit = 20;
            steps.Ready = () => false;
            steps.Start();
            Assert.Equal(Result.RUN, steps.Monitor());
            Thread.Sleep(30);
            // Thirty ms after start, the 20 ms limit has passed: the step reports TIMEOUT and
            // Monitor returns FAIL.
            Assert.Equal(Result.FAIL, steps.Monitor());
            Assert.Equal(Result.TIMEOUT, steps.Last);

            steps.Ready = () => null;
            steps.Start();
            Assert.Equal(Result.FAIL, steps.Monitor());
            Assert.Equal(Result.FAIL, steps.Last);
        }
    }
}
