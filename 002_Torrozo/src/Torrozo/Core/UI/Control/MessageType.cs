namespace Torrozo.Core.UI.Control
{
    /// <summary>
    /// The kind of a message shown by MessageControl.
    /// </summary>
    public enum MessageType
    {
        Custom,
    }
}
