namespace Torrozo.Core.Common.DeviceData
{
    /// <summary>
    /// Operations of the signal tower ("SignalTower.Reset" silences the buzzer).
    /// </summary>
    public enum AITSignalTowerOperation
    {
        Reset,
    }
}
