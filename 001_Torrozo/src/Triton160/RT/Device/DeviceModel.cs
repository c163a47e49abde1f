/*
 * Holds the program's devices as public static fields that any code can reach without a lookup.
 * DeviceManager.Initialize fills them by reflection, passing each field's name to GetDevice.
 * Renaming a field therefore changes which device it receives, and every field must be a type
 * GetDevice's result can be assigned to, or SetValue throws. Until that loop runs, every field is
 * null. IoSignalTower.Initialize reads the four signal light fields, so those must be filled
 * before it is called.
 */
using Torrozo.Core.RT.Device.Unit;


namespace Torrozo.Triton160.RT.Device
{
    public static class DeviceModel
    {
        public static IoSensor SensorChamberDoor;
        public static IoSensor SensorBackPanelDoor;
        public static IoSensor SensorPumpDoor;

        public static IoHeartbeat Heartbeat;
        public static IoRf Rf;

        public static IoPump MainPump;
        public static IoBoostPump BoostPump;
        public static IoValve ValveMfc1;
        public static IoValve ValveMfc2;
        public static IoValve ValveMfc3;
        public static IoValve ValveMfc4;
        public static IoValve ValveMfc5;

        public static IoValve ValveChamberPurge;
        public static IoValve ValveProcessGasFinal;
        public static IoValve ValveChamberPumping;
        public static IoValve ValveChamberVent;
        public static IoThrottleValve ThrottleValve;

        public static IoMfc MfcGas1;
        public static IoMfc MfcGas2;
        public static IoMfc MfcGas3;
        public static IoMfc MfcGas4;
        public static IoMfc MfcGas5;

        public static IoPressureMeter PressureMeterChamber;

        /// <summary>
        /// These four outputs are taken over by IoSignalTower and rewritten on each of its Monitor
        /// passes.
        /// </summary>
        public static IoSignalLight SignalTowerRedLight;
        public static IoSignalLight SignalTowerYellowLight;
        public static IoSignalLight SignalTowerGreenLight;
        public static IoSignalLight SignalTowerBuzzer;
        /// <summary>
        /// Set first by the reflection loop, then set again from the custom device that
        /// DeviceManager adds.
        /// </summary>
        public static IoSignalTower SignalTower;
        public static IoPressureControl PressureControl;

        public static IoStatistics StatisticsRfOnTime;
        public static IoStatistics StatisticsPumpOnTime;

        public static IoEmo EmoSystem;
        public static IoReset ResetPlcSignal;

        public static IoPlcDateTime PlcDateTime;
    }
}
