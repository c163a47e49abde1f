namespace Torrozo.Core.RT.SCCore
{
    /// <summary>
    /// Whether the throttle valve and the pump's N2 pressure and water flow signals are fitted.
    /// </summary>
    public class PressureControlConfig
    {
        public bool EnableThrottleValve { get; set; }
        public bool PumpEnableN2Pressure { get; set; }
        public bool PumpEnableWaterFlow { get; set; }
    }
}
