namespace Torrozo.Core.RT.Fsm
{
    /// <summary>
    /// A transition target that keeps the current state; negative so it differs from every
    /// entity state, which count from 0.
    /// </summary>
    public enum FSM_STATE
    {
        SAME_STATE = -1,
    }
}
