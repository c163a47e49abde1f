/*
 * Drives the red, yellow and green tower lights and the alarm buzzer from the PM module state.
 * Initialize takes the four outputs from DeviceModel, publishes a light snapshot and registers the
 * Reset operation. Monitor is meant to be called repeatedly. Each pass it advances a 500-step
 * blink phase, picks a status for each light from PM state, RF and valve activity, and writes
 * every output. The _buzzerCleared flag is shared by ClearBuzzer, Monitor and Reset. Writes made
 * through SetLight, Reset or ClearBuzzer last only until the next Monitor pass.
 */
using System.Diagnostics;
using Torrozo.Core.Common.DeviceData;
using Torrozo.Core.RT.DataCenter;
using Torrozo.Core.RT.Device;
using Torrozo.Core.RT.Device.Unit;
using Torrozo.Core.RT.Event;
using Torrozo.Core.RT.Log;
using Torrozo.Core.Util;
using Torrozo.Platform;
using Torrozo.Triton160.Common;


namespace Torrozo.Triton160.RT.Device
{
    public class IoSignalTower : BaseDevice, IDevice
    {
        #region publicuser define command

        #endregion

        #region bound of PLC IO
        #endregion

        #region public propery
        #endregion

        #region private property

        private IoSignalLight red = null;

        private IoSignalLight yellow = null;

        private IoSignalLight green = null;

        private IoSignalLight alarmBuzzer = null;
        #endregion

        /// <summary>
        /// Set only by ClearBuzzer while PM is in Error. It silences the buzzer in Monitor's Error
        /// branch and is cleared by Reset or by ClearBuzzer outside Error.
        /// </summary>
        private bool _buzzerCleared = false;
        /// <summary>
        /// Blink phase, flipped every 500 by Monitor. Any output in Binking status copies it.
        /// </summary>
        private bool binking = false;
        private DeviceTimer timer = new DeviceTimer();
        public TowerLightStatus Red { get; private set; }
        public TowerLightStatus Yellow { get; private set; }
        public TowerLightStatus Green { get; private set; }
        public TowerLightStatus Buzzer_Alarm { get; private set; }
        /// <summary>
        /// Started by BuzzerBlinking. While it runs, Monitor turns an Off buzzer into Binking.
        /// </summary>
        public DeviceTimer _timerBuzzerBlinking = new DeviceTimer();

        #region Interface Methold
        /// <summary>
        /// Reads back the output value, not the Green status property, so it shows what was last
        /// written.
        /// </summary>
        public bool IsGreenOn
        {
            get { return green.Value; }
        }

        public bool IsYellowOn
        {
            get { return yellow.Value; }
        }

        public bool IsRedOn
        {
            get { return red.Value; }
        }

        public IoSignalTower(string module, string name, string display, string deviceID) : base(module, name, display, deviceID)
        {
        }

        public bool Initialize()
        {
            // DeviceModel must already be filled. The assert checks this only in debug builds.
            red = DeviceModel.SignalTowerRedLight;
            yellow = DeviceModel.SignalTowerYellowLight;
            green = DeviceModel.SignalTowerGreenLight;
            alarmBuzzer = DeviceModel.SignalTowerBuzzer;
            Debug.Assert(red != null && yellow != null && green != null && alarmBuzzer != null);

            // The published snapshot reads the outputs on demand. The tower has no blue light, so
            // that flag is always false.
            DATA.Subscribe($"Device.{ModuleName.System}.{Name}", () =>
            {
                return new AITSignalTowerData()
                {
                    DeviceName = Name,
                    DeviceSchematicId = DeviceID,
                    DisplayName = Display,
                    IsBlueLightOn = false,
                    IsGreenLightOn = IsGreenOn,
                    IsRedLightOn = IsRedOn,
                    IsYellowLightOn = IsYellowOn
                };
            },
            SubscriptionAttribute.FLAG.PubOnChange);

            // The Reset operation goes to ClearBuzzer, not to the Reset method below.
            DEVICE.Register($"{Name}.{AITSignalTowerOperation.Reset}", ClearBuzzer);

            return true;
        }

        public void Terminate()
        {

        }

        public void SetLight(LightType light, LightStatus st)
        {
            // Monitor overwrites these values on its next pass. BUZZER and any value not listed
            // change nothing. BLINK, being unequal to ON, turns a light off.
            switch (light)
            {
                case LightType.RED:
                    red.Value = (st == LightStatus.ON);
                    break;
                case LightType.GREEN:
                    green.Value = (LightStatus.ON == st);
                    break;
                case LightType.YELLOW:
                    yellow.Value = (LightStatus.ON == st);
                    break;
                case LightType.BUZZER:
                    break;
            }
        }

        /// <summary>
        /// The time uses the same units as Monitor's 500 blink period.
        /// </summary>
        public void BuzzerBlinking(double time)
        {
            _timerBuzzerBlinking.Start(time);
        }

        public void Monitor()
        {
            // The first call starts the timer. Each timeout restarts it and flips the phase, so a
            // Binking output is on for one period and off for the next.
            if (timer.IsIdle())
                timer.Start(500);

            if (timer.IsTimeout())
            {
                timer.Start(500);
                binking = !binking;
            }

            var pmState = (PMState)DATA.Poll(ModuleName.PM.ToString(), StateData.CurrentModuleState.ToString());
            var valves = DEVICE.GetDevice<IoValve>();

            // Priority order: Error wins over RF or valve activity, which wins over the idle
            // yellow; only one branch sets the lights per pass.
            if (pmState == PMState.Error)
            {
                Green = TowerLightStatus.Off;
                Red = TowerLightStatus.On;
                Yellow = TowerLightStatus.Off;
                // Once the buzzer is cleared in Error it stays silent until Reset, or until ClearBuzzer
                // runs outside Error and resets the flag.
                Buzzer_Alarm = _buzzerCleared ? TowerLightStatus.Off : TowerLightStatus.On;
            }
            else if (DeviceModel.Rf.IsRfOn || valves.Exists((v) => v.Status))
            {
                Green = TowerLightStatus.On;
                Red = TowerLightStatus.Off;
                Yellow = TowerLightStatus.Off;
                Buzzer_Alarm = TowerLightStatus.Off;
            }
            else
            {
                Green = TowerLightStatus.Off;
                Red = TowerLightStatus.Off;
                Yellow = TowerLightStatus.On;
                Buzzer_Alarm = TowerLightStatus.Off;
            }

            // A blink request only replaces Off. An uncleared Error buzzer stays steadily on, and
            // the request lapses once the timer times out.
            if (Buzzer_Alarm == TowerLightStatus.Off)
            {
                if (!_timerBuzzerBlinking.IsIdle() && !_timerBuzzerBlinking.IsTimeout()) { Buzzer_Alarm = TowerLightStatus.Binking; }
            }

            // These four switches write every output on each pass, whatever was set elsewhere.
            switch (Red)
            {
                case TowerLightStatus.On:
                    red.Value = true;
                    break;
                case TowerLightStatus.Off:
                    red.Value = false;
                    break;
                case TowerLightStatus.Binking:
                    red.Value = binking;
                    break;
            }

            switch (Yellow)
            {
                case TowerLightStatus.On:
                    yellow.Value = true;
                    break;
                case TowerLightStatus.Off:
                    yellow.Value = false;
                    break;
                case TowerLightStatus.Binking:
                    yellow.Value = binking;
                    break;
            }

            switch (Green)
            {
                case TowerLightStatus.On:
                    green.Value = true;
                    break;
                case TowerLightStatus.Off:
                    green.Value = false;
                    break;
                case TowerLightStatus.Binking:
                    green.Value = binking;
                    break;
            }

            switch (Buzzer_Alarm)
            {
                case TowerLightStatus.On:
                    alarmBuzzer.Value = true;
                    break;
                case TowerLightStatus.Off:
                    alarmBuzzer.Value = false;
                    break;
                case TowerLightStatus.Binking:
                    alarmBuzzer.Value = binking;
                    break;
            }
        }

        /// <summary>
        /// Clears the outputs and the flag at once. The next Monitor pass rewrites the outputs from
        /// the current state.
        /// </summary>
        public void Reset()
        {
            red.Value = false;
            yellow.Value = false;
            green.Value = false;
            alarmBuzzer.Value = false;
            _buzzerCleared = false;
        }
        #endregion

        #region private method
        #endregion
        #region device operation function register

        /// <summary>
        /// Handler for the Reset operation. The buzzer is cleared only while the system is in
        /// Error; in other states the flag is reset to false, and the output written here is
        /// overwritten on the next Monitor pass.
        /// </summary>
        private bool? ClearBuzzer(out string reason, int time, object[] param)
        {
            reason = "";
            var pmState = (PMState)DATA.Poll(ModuleName.PM.ToString(), StateData.CurrentModuleState.ToString());
            _buzzerCleared = (pmState == PMState.Error);
            alarmBuzzer.Value = false;
            // Reports success whatever the PM state was.
            return true;
        }
        #endregion
    }
}
