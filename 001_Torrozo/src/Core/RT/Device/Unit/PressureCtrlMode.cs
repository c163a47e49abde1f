namespace Torrozo.Core.RT.Device.Unit
{
    /// <summary>
    /// The throttle valve's work mode, as its mode output takes it.
    /// </summary>
    public enum PressureCtrlMode
    {
        Position = 0,
        Pressure = 1,
    }
}
