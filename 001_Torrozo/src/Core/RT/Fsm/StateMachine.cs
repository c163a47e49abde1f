using System;
using System.Collections.Generic;
using Torrozo.Core.RT.Log;

namespace Torrozo.Core.RT.Fsm
{
    /// <summary>
    /// The transition table and the current state of one entity (T). The table is filled in the
    /// entity's constructor and only read afterwards, so Check may look it up from any thread
    /// while the entity's own thread dispatches.
    /// </summary>
    public class StateMachine<T> : IStateMachine
    {
        private readonly string _name;
        private readonly Dictionary<Tuple<int, int>, Tuple<FsmFunc, int>> _transitions = new Dictionary<Tuple<int, int>, Tuple<FsmFunc, int>>();
        private readonly Dictionary<int, Tuple<FsmFunc, int>> _anyState = new Dictionary<int, Tuple<FsmFunc, int>>();
        private readonly Dictionary<int, FsmFunc> _enter = new Dictionary<int, FsmFunc>();
        private readonly Dictionary<int, FsmFunc> _exit = new Dictionary<int, FsmFunc>();
        private readonly Dictionary<int, string> _stateNames = new Dictionary<int, string>();
        private readonly Dictionary<int, string> _msgNames = new Dictionary<int, string>();
        private volatile int _state;

        public StateMachine(string name, int initialState, int intervalMs)
        {
            _name = name;
            _state = initialState;
            Interval = intervalMs;
            foreach (FSM_MSG msg in Enum.GetValues(typeof(FSM_MSG)))
                MapMessage((int)msg, msg.ToString());
        }

        public int State
        {
            get { return _state; }
        }

        public int Interval { get; private set; }

        public void Transition(int state, int msg, FsmFunc handler, int next)
        {
            _transitions[Tuple.Create(state, msg)] = Tuple.Create(handler, next);
        }

        /// <summary>
        /// Applies in every state that has no transition of its own for msg.
        /// </summary>
        public void AnyStateTransition(int msg, FsmFunc handler, int next)
        {
            _anyState[msg] = Tuple.Create(handler, next);
        }

        /// <summary>
        /// enter runs on every way into state, exit on every way out of it. A transition that
        /// stays in its state (FSM_STATE.SAME_STATE, or a target equal to the source) neither
        /// leaves nor enters, so it runs neither action.
        /// </summary>
        public void EnterExitTransition(int state, FsmFunc enter, FsmFunc exit)
        {
            _enter[state] = enter;
            _exit[state] = exit;
        }

        public bool FindTransition(int state, int msg)
        {
            return _transitions.ContainsKey(Tuple.Create(state, msg)) || _anyState.ContainsKey(msg);
        }

        public void MapState(int state, string name)
        {
            _stateNames[state] = name;
        }

        public void MapMessage(int msg, string name)
        {
            _msgNames[msg] = name;
        }

        /// <summary>
        /// A message without a transition is dropped. A null handler takes the transition. On a
        /// change of state the old state's exit action runs, then the new state's enter action,
        /// and only then State changes, so both actions still see the state being left.
        /// </summary>
        public void Dispatch(int msg, object[] args)
        {
            Tuple<FsmFunc, int> transition;
            int from = _state;
            if (!_transitions.TryGetValue(Tuple.Create(from, msg), out transition) && !_anyState.TryGetValue(msg, out transition))
                return;

            if (!Call(transition.Item1, args, from, msg))
                return;

            int to = transition.Item2 == (int)FSM_STATE.SAME_STATE ? from : transition.Item2;
            if (to == from)
                return;

            FsmFunc action;
            if (_exit.TryGetValue(from, out action))
                Call(action, args, from, msg);
            if (_enter.TryGetValue(to, out action))
                Call(action, args, from, msg);
            _state = to;
            LOG.Write(string.Format("{0}: {1} --{2}--> {3}", _name, StateName(from), MsgName(msg), StateName(to)));
        }

        /// <summary>
        /// An exception is logged and counts as false.
        /// </summary>
        private bool Call(FsmFunc func, object[] args, int state, int msg)
        {
            if (func == null)
                return true;
            try
            {
                return func(args);
            }
            catch (Exception ex)
            {
                LOG.Write(ex, string.Format("{0}: {1} failed in {2} on {3}", _name, func.Method.Name, StateName(state), MsgName(msg)));
                return false;
            }
        }

        private string StateName(int state)
        {
            string name;
            return _stateNames.TryGetValue(state, out name) ? name : state.ToString();
        }

        private string MsgName(int msg)
        {
            string name;
            return _msgNames.TryGetValue(msg, out name) ? name : msg.ToString();
        }
    }
}
