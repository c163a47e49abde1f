namespace Torrozo.Core.RT.Event
{
    /// <summary>
    /// How the UI shows an event: Log in the event list, Dialog as a message box, Msg as a
    /// balloon. HOST events are for the factory host (and the UI's own notes).
    /// </summary>
    public enum EventType
    {
        Log = 0,
        Dialog,
        AutoExit,
        SWAlarm,
        Msg,
        HOST,
    }
}
