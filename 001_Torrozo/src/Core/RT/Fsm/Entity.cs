using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;
using Torrozo.Core.RT.Log;

namespace Torrozo.Core.RT.Fsm
{
    /// <summary>
    /// An object driven by a state machine on its own thread. A derived entity sets fsm and
    /// registers its transitions in its constructor; Initialize then starts the thread, which
    /// calls Init once and afterwards handles the posted messages in order and a timer message
    /// every fsm.Interval ms. Posted messages go before the next timer message.
    /// </summary>
    public class Entity
    {
        private readonly BlockingCollection<Tuple<int, object[]>> _queue = new BlockingCollection<Tuple<int, object[]>>();
        private volatile bool _terminated;

        protected IStateMachine fsm;

        /// <summary>
        /// Set by the derived entity when it is up.
        /// </summary>
        public bool Running { get; protected set; }

        public virtual bool Initialize()
        {
            _terminated = false;
            new Thread(Loop) { Name = GetType().Name, IsBackground = true }.Start();
            return true;
        }

        /// <summary>
        /// Stops the thread after the message it is handling.
        /// </summary>
        public virtual void Terminate()
        {
            _terminated = true;
        }

        /// <summary>
        /// Queues msg from any thread, also from inside a handler: the message is then handled
        /// after the current transition.
        /// </summary>
        public void PostMsg<T>(T msg, params object[] args) where T : struct
        {
            _queue.Add(Tuple.Create(Convert.ToInt32(msg), args));
        }

        protected virtual bool Init()
        {
            return true;
        }

        protected void Transition<TState, TMsg>(TState from, TMsg msg, FsmFunc handler, TState to)
        {
            fsm.Transition(Convert.ToInt32(from), Convert.ToInt32(msg), handler, Convert.ToInt32(to));
        }

        protected void AnyStateTransition(int msg, FsmFunc handler, int to)
        {
            fsm.AnyStateTransition(msg, handler, to);
        }

        /// <summary>
        /// msg is not used: the actions run on every change into or out of state.
        /// </summary>
        protected void EnterExitTransition<TState, TMsg>(TState state, FsmFunc enter, TMsg msg, FsmFunc exit)
        {
            fsm.EnterExitTransition(Convert.ToInt32(state), enter, exit);
        }

        private void Loop()
        {
            try
            {
                if (!Init())
                {
                    LOG.Error(string.Format("{0} Init failed", GetType().Name));
                    return;
                }
            }
            catch (Exception ex)
            {
                LOG.Write(ex, string.Format("{0} Init failed", GetType().Name));
                return;
            }

            Stopwatch tick = Stopwatch.StartNew();
            while (!_terminated)
            {
                Tuple<int, object[]> item;
                int wait = (int)Math.Max(0, fsm.Interval - tick.ElapsedMilliseconds);
                if (_queue.TryTake(out item, wait))
                {
                    fsm.Dispatch(item.Item1, item.Item2);
                    continue;
                }
                tick.Restart();
                fsm.Dispatch((int)FSM_MSG.TIMER, null);
            }
        }
    }
}
