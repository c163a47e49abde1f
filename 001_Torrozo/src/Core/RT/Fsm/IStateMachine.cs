namespace Torrozo.Core.RT.Fsm
{
    /// <summary>
    /// The machine behind Entity.fsm. States and messages are ints; entities register them from
    /// their own enums.
    /// </summary>
    public interface IStateMachine
    {
        int State { get; }

        /// <summary>
        /// Milliseconds between two timer messages.
        /// </summary>
        int Interval { get; }

        void Transition(int state, int msg, FsmFunc handler, int next);

        void AnyStateTransition(int msg, FsmFunc handler, int next);

        void EnterExitTransition(int state, FsmFunc enter, FsmFunc exit);

        /// <summary>
        /// True if msg has a transition from state, its own or one registered for any state.
        /// </summary>
        bool FindTransition(int state, int msg);

        void MapState(int state, string name);

        void MapMessage(int msg, string name);

        /// <summary>
        /// Handles one message in the current state; called by the owner's thread only.
        /// </summary>
        void Dispatch(int msg, object[] args);
    }
}
