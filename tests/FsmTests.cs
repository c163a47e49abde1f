/*
 * Tests the Fsm StateMachine through Chamber, a small Entity whose rules are registered in its
 * constructor. Messages are handled on the entity's own thread, so the tests poll counters that
 * the handlers bump and only then assert on the state. The first test covers handlers that return
 * false or throw, and rules that apply from any state. The second counts enter and exit actions
 * across repeated self-transitions in Process.
 */
using System;
using System.Diagnostics;
using System.Threading;
using Torrozo.Core.RT.Fsm;
using Xunit;

namespace Triton160.Tests
{
    public class FsmTests
    {
        /// <summary>
        /// Registers its rules the way PMEntity does, with a 10 ms timer.
        /// </summary>
        private class Chamber : Entity, IEntity
        {
            public enum S { Init, Idle, Error, Process }
            public enum M { Idle, Start, Fault, Reset, Post }

            /// <summary>
            /// The test thread writes this and the Start handler reads it on the machine's thread.
            /// </summary>
            public volatile bool Accept;
            /// <summary>
            /// Handlers bump these counters; a test compares them before and after a post to know
            /// the handler has run.
            /// </summary>
            public int Handled, Ticks, Enters, Exits, ErrorEnters;

            public Chamber()
            {
                // The machine starts in Init and ticks every 10 ms.
                fsm = new StateMachine<Chamber>("Test", (int)S.Init, 10);
                Transition(S.Init, M.Idle, null, S.Idle);
                // The enter action counts entries into Error; there is no exit action.
                EnterExitTransition(S.Error, o => ++ErrorEnters > 0, FSM_MSG.NONE, null);
                // The handler always returns true after counting, and SAME_STATE keeps whatever
                // state the machine is in.
                AnyStateTransition((int)FSM_MSG.WARNING, o => ++Handled > 0, (int)FSM_STATE.SAME_STATE);
                AnyStateTransition((int)FSM_MSG.ALARM, o => ++Handled > 0, (int)S.Error);
                // Reset is accepted from any state, but its handler returns true only in Error.
                // Anywhere else the state stays.
                AnyStateTransition((int)M.Reset, o => ++Handled > 0 && fsm.State == (int)S.Error, (int)S.Idle);
                // Handled is bumped before the && test, so a refused Start is still counted and
                // the test can wait on it.
                Transition(S.Idle, M.Start, o => ++Handled > 0 && Accept, S.Process);
                // The handler counts the message and then throws; the test shows the state stays
                // Idle.
                Transition(S.Idle, M.Fault, o => { Handled++; throw new InvalidOperationException(); }, S.Error);
                Transition(S.Process, FSM_MSG.TIMER, o =>
                {
                    // Like fProcess: done posts the next message and takes the self-transition.
                    if (++Ticks == 3)
                        PostMsg(M.Post);
                    // Ticks 1 and 2 return false and stay in Process. Tick 3 posts Post and
                    // returns true.
                    return Ticks >= 3;
                }, S.Process);
                Transition(S.Process, M.Post, null, S.Idle);
                // Enters and Exits count visits to Process; the second test shows that
                // self-transitions do not run them again.
                EnterExitTransition(S.Process, o => ++Enters > 0, FSM_MSG.NONE, o => ++Exits > 0);
            }

            public int State { get { return fsm.State; } }

            /// <summary>
            /// Check only looks for a rule for msg in the current state; it does not run the
            /// handler. reason is always empty.
            /// </summary>
            public bool Check(int msg, out string reason, params object[] args)
            {
                reason = "";
                return fsm.FindTransition(fsm.State, msg);
            }

            /// <summary>
            /// Setting Running is what the tests wait on after Initialize.
            /// </summary>
            protected override bool Init()
            {
                Running = true;
                return true;
            }
        }

        /// <summary>
        /// Polls every 5 ms and fails with "timed out" after 3 s.
        /// </summary>
        private static void Until(Func<bool> done)
        {
            var watch = Stopwatch.StartNew();
            while (!done())
            {
                Assert.True(watch.ElapsedMilliseconds < 3000, "timed out");
                Thread.Sleep(5);
            }
        }

        /// <summary>
        /// Waits for Handled to grow, so use it only for messages whose handler bumps Handled; a
        /// null handler would time out.
        /// </summary>
        private static void Post<T>(Chamber chamber, T msg) where T : struct
        {
            int handled = chamber.Handled;
            chamber.PostMsg(msg);
            Until(() => chamber.Handled > handled);
        }

        [Fact]
        public void HandlersDecideTheMoveAndAnyStateRulesApplyEverywhere()
        {
            var chamber = new Chamber();
            string reason;
            Assert.True(chamber.Initialize());
            Until(() => chamber.Running);
            chamber.PostMsg(Chamber.M.Idle);
            Until(() => chamber.State == (int)Chamber.S.Idle);
            // Reset has an any-state rule, so it is found in Idle. Post has a rule only from
            // Process.
            Assert.True(chamber.Check((int)Chamber.M.Reset, out reason));
            Assert.False(chamber.Check((int)Chamber.M.Post, out reason));

            // false keeps the state, and so does a handler that throws.
            Post(chamber, Chamber.M.Start);
            Post(chamber, Chamber.M.Fault);
            Assert.Equal((int)Chamber.S.Idle, chamber.State);
            Post(chamber, FSM_MSG.WARNING);
            Assert.Equal((int)Chamber.S.Idle, chamber.State);

            // The first ALARM moves Idle to Error and runs the enter action. The second ALARM,
            // sent while already in Error, leaves ErrorEnters at 1.
            Post(chamber, FSM_MSG.ALARM);
            Post(chamber, FSM_MSG.ALARM);
            Post(chamber, FSM_MSG.WARNING);
            Assert.Equal((int)Chamber.S.Error, chamber.State);
            Assert.Equal(1, chamber.ErrorEnters);
            // The Reset handler sees Error and returns true, so the machine moves to Idle.
            Post(chamber, Chamber.M.Reset);
            Assert.Equal((int)Chamber.S.Idle, chamber.State);
            chamber.Terminate();
        }

        [Fact]
        public void SelfTransitionsRunNoExitSoTheExitRunsOncePerVisit()
        {
            // With Accept set, Start is taken from Idle.
            var chamber = new Chamber { Accept = true };
            chamber.Initialize();
            chamber.PostMsg(Chamber.M.Idle);
            chamber.PostMsg(Chamber.M.Start);
            // Trace: Idle takes Start into Process (Enters 1). Ticks 1 and 2 stay, and tick 3
            // posts Post through a self-transition. Post then moves to Idle (Exits 1).
            Until(() => chamber.Ticks >= 3 && chamber.State == (int)Chamber.S.Idle);
            Assert.Equal(1, chamber.Enters);
            Assert.Equal(1, chamber.Exits);
            chamber.Terminate();
        }
    }
}
