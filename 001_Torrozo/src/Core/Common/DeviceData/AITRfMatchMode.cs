namespace Torrozo.Core.Common.DeviceData
{
    /// <summary>
    /// The match mode as the match takes it (0 manual, 1 auto).
    /// </summary>
    public enum AITRfMatchMode
    {
        Manual = 0,
        Auto = 1,
    }
}
