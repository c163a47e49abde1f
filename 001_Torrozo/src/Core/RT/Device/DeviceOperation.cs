namespace Torrozo.Core.RT.Device
{
    /// <summary>
    /// A device operation, registered through DEVICE.Register as "Device.Operation". param holds
    /// the values sent with the command (strings from the recipe and the UI); time is the ramp
    /// time in ms, 0 for at once. true: done; false: refused, with the reason; null: accepted and
    /// still going on.
    /// </summary>
    public delegate bool? DeviceOperation(out string reason, int time, object[] param);
}
