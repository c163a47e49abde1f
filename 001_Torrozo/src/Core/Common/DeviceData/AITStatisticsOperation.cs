namespace Torrozo.Core.Common.DeviceData
{
    /// <summary>
    /// Operations of an on-time counter (ResetPMInterval starts the count again from 0).
    /// </summary>
    public enum AITStatisticsOperation
    {
        ResetPMInterval,
    }
}
