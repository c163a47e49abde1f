namespace Torrozo.Core.RT.Fsm
{
    /// <summary>
    /// Messages of the machine itself. They share the int message channel with the entities' own
    /// MSG enums, which count from 0, so these values are negative.
    /// </summary>
    public enum FSM_MSG
    {
        NONE = -100,
        TIMER,
        WARNING,
        ALARM,
    }
}
