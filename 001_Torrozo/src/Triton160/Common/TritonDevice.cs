namespace Torrozo.Triton160.Common
{
    /// <summary>
    /// Device names: the fields of DeviceModel, as the device layer registers them.
    /// </summary>
    public enum TritonDevice
    {
        T160,
        SensorChamberDoor,
        SensorBackPanelDoor,
        SensorPumpDoor,
        Heartbeat,
        Rf,
        MainPump,
        BoostPump,
        ValveMfc1,
        ValveMfc2,
        ValveMfc3,
        ValveMfc4,
        ValveMfc5,
        ValveChamberPurge,
        ValveProcessGasFinal,
        ValveChamberPumping,
        ValveChamberVent,
        ThrottleValve,
        MfcGas1,
        MfcGas2,
        MfcGas3,
        MfcGas4,
        MfcGas5,
        PressureMeterChamber,
        SignalTowerRedLight,
        SignalTowerYellowLight,
        SignalTowerGreenLight,
        SignalTowerBuzzer,
        SignalTower,
        PressureControl,
        StatisticsRfOnTime,
        StatisticsPumpOnTime,
        EmoSystem,
        ResetPlcSignal,
        PlcDateTime,
    }
}
