namespace Torrozo.Triton160.Common
{
    /// <summary>
    /// Device names: the fields of DeviceModel, as the device layer registers them.
    /// </summary>
    public enum TritonDevice
    {
        T160,
        Rf,
        ValveMfc1,
        ValveMfc2,
        ValveMfc3,
        ValveMfc4,
        ValveMfc5,
        MfcGas1,
        MfcGas2,
        MfcGas3,
        MfcGas4,
        MfcGas5,
        PressureMeterChamber,
        SignalTower,
        StatisticsRfOnTime,
        StatisticsPumpOnTime,
        EmoSystem,
    }
}
