namespace Torrozo.Core.RT.Event
{
    /// <summary>
    /// Warning and Alarm events of the log go to the alarm list and to OnAlarmEvent.
    /// </summary>
    public enum EventLevel
    {
        Info = 0,
        Warning,
        Alarm,
        Error,
        HighPriority,
    }
}
