namespace Torrozo.Core.RT.Device.Unit
{
    /// <summary>
    /// What a signal-tower light or the buzzer shows; Binking flashes on the tower's 1 s cycle.
    /// </summary>
    public enum TowerLightStatus
    {
        On,
        Off,
        Binking,
    }
}
