/*
 * Integration tests that drive the devices of the simulator IO shared with IoSimulatorTests, in
 * the "IO" collection, so they run one at a time with the other IO tests. Each test acts through
 * DeviceModel, DEVICE, OP or PM messages, then polls with IoSimulatorTests.Until until the outputs
 * or published data match. Whatever a test changes (SC items, forced DI values, handlers, PM
 * state) is put back in a finally block, and PM is returned to Idle afterwards, so the next test
 * starts from the idle tower state.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Torrozo.Core.RT.DataCenter;
using Torrozo.Core.RT.Device;
using Torrozo.Core.RT.Device.Unit;
using Torrozo.Core.RT.Event;
using Torrozo.Core.RT.Fsm;
using Torrozo.Core.RT.IOCore;
using Torrozo.Core.RT.OperationCenter;
using Torrozo.Core.RT.SCCore;
using Torrozo.Core.RT.Simulator;
using Torrozo.Core.Util;
using Torrozo.Triton160.Common;
using Torrozo.Triton160.RT.Device;
using Torrozo.Triton160.RT.Module;
using Torrozo.Triton160.UI.Config;
using Xunit;

namespace Triton160.Tests
{
    [Collection("IO")]
    public class DeviceTests
    {
        /// <summary>
        /// The devices of the real Config/DeviceModel.Hz.xml on the simulator's IO, monitored by the
        /// running device entity, with PM giving the state the tower shows.
        /// </summary>
        private static Lazy<IOGroupManager> Io
        {
            // All tests share this one lazy instance, which is created at the first Value read.
            get { return IoSimulatorTests.Io; }
        }

        /// <summary>
        /// Polls rather than reading once, because the tower outputs follow the PM state only after
        /// a delay.
        /// </summary>
        private static void Lights(IOGroupManager io, bool red, bool yellow, bool green, bool buzzer)
        {
            IoSimulatorTests.Until(() => io.GetDO("DO_Red_light") == red && io.GetDO("DO_Yellow_light") == yellow
                && io.GetDO("DO_Green_light") == green && io.GetDO("DO_Buzzer") == buzzer);
        }

        [Fact]
        public void TowerShowsIdleActivityAndErrorAndItsResetSilencesTheBuzzer()
        {
            var io = Io.Value;
            string reason;
            // Lookup matches the name and the type together: ValveMfc1 is not found as an IoMfc,
            // and the T160 name gives no IoValve.
            Assert.Same(DeviceModel.ValveMfc1, DEVICE.GetDevice<IoValve>("ValveMfc1"));
            Assert.Null(DEVICE.GetDevice<IoMfc>("ValveMfc1"));
            Assert.Null(DEVICE.GetDevice<IoValve>(TritonDevice.T160.ToString()));

            // With every valve closed, the tower shows idle (yellow only). Opening ValveMfc1 turns
            // it green, and closing it turns it back to yellow.
            foreach (var valve in DEVICE.GetDevice<IoValve>())
                Assert.True(valve.TurnValve(false, out reason));
            Lights(io, false, true, false, false);
            Assert.True(DeviceModel.ValveMfc1.TurnValve(true, out reason));
            Lights(io, false, false, true, false);
            Assert.True(DeviceModel.ValveMfc1.TurnValve(false, out reason));
            Lights(io, false, true, false, false);

            // An alarm sends PM to Error, which the tower shows as red with the buzzer sounding.
            Singleton<PMEntity>.Instance.PostMsg(FSM_MSG.ALARM);
            try
            {
                Lights(io, true, false, false, true);
                Assert.True(DEVICE.Do("SignalTower.Reset", 0, true));
                // The pause lets the tower entity handle the reset before the silenced state is
                // checked.
                Thread.Sleep(300);
                Lights(io, true, false, false, false);
                // An alarm reset of the device layer clears the silence: a lasting Error sounds again.
                Singleton<DeviceEntity>.Instance.PostMsg(DeviceEntity.MSG.ResetAlarm);
                Lights(io, true, false, false, true);
            }
            finally
            {
                // PM is reset in finally, so a failed check still leaves the tower back at yellow.
                Singleton<PMEntity>.Instance.PostMsg(PMEntity.MSG.Reset);
            }
            Lights(io, false, true, false, false);
        }

        [Fact]
        public void ValveWhoseFeedbackNeverComesPostsAnAlarmThatSendsPmToError()
        {
            var io = Io.Value;
            var alarms = new List<EventItem>();
            Action<EventItem> onAlarm = e => { lock (alarms) alarms.Add(e); };
            string reason;
            // A short feedback alarm time together with a feedback input forced false means the
            // opened valve's feedback never arrives, and the alarm comes quickly.
            SC.SetItemValue("System_ValveFeedbackAlarmTime", 0.5);
            Singleton<DiForce>.Instance.ForceValues["DI_Chamber_purge_valve_state_fb"] = false;
            Singleton<EventManager>.Instance.OnAlarmEvent += onAlarm;
            try
            {
                Assert.True(DeviceModel.ValveChamberPurge.TurnValve(true, out reason));
                // The alarm is matched by its description, which begins with the device name
                // followed by a colon.
                IoSimulatorTests.Until(() => { lock (alarms) return alarms.Exists(e => e.Level == EventLevel.Alarm && e.Description.StartsWith("ValveChamberPurge:")); });
                Assert.False(DeviceModel.ValveChamberPurge.Status);
                IoSimulatorTests.Until(() => PmTests.State == PMState.Error);
            }
            finally
            {
                Singleton<EventManager>.Instance.OnAlarmEvent -= onAlarm;
                DeviceModel.ValveChamberPurge.TurnValve(false, out reason);
                Singleton<DiForce>.Instance.ForceValues.Remove("DI_Chamber_purge_valve_state_fb");
                // The default time of 10 is restored, so later tests that switch valves do not hit
                // the short alarm time.
                SC.SetItemValue("System_ValveFeedbackAlarmTime", 10);
            }
            // The alarm left PM in Error, so the test returns it to Idle for the tests that
            // follow.
            PmTests.ToIdle();
        }

        [Fact]
        public void TheUisChartKeysAndIoNamesAreThoseRtPublishesAndUses()
        {
            var io = Io.Value;
            // A chart key RT does not publish is a missing data-log column, which empties the chart.
            Singleton<SystemConfigManager>.Instance.Initialize();
            var keys = Singleton<DataManager>.Instance.GetKeys();
            // Every monitored item in the UI configuration must be a key that DataManager
            // publishes.
            Assert.All(Singleton<SystemConfigManager>.Instance.GetMonitorDataList(), item => Assert.Contains(item.Item1, keys));
            // The AO names the UI reads through IO must equal those of the simulator's "local"
            // group.
            Assert.Equal(io.GetIONameList("local", IOType.AO), IO.GetIONameList(IOType.AO));
        }

        [Fact]
        public void DeviceCmdOpensAGasLineValveAndASecondOneClosesIt()
        {
            var io = Io.Value;
            // The overview's TurnValveCommand sends the clicked valve's name and !Feedback.
            OP.DoOperation("DeviceCmd", "ValveMfc1", "TurnValve", true);
            // Waits on the published status rather than on the DO, so the test covers the whole
            // path from the operation to the data the UI polls.
            IoSimulatorTests.Until(() => (bool)DATA.Poll("System.IoValve.ValveMfc1.Status"));
            OP.DoOperation("DeviceCmd", "ValveMfc1", "TurnValve", false);
            IoSimulatorTests.Until(() => !(bool)DATA.Poll("System.IoValve.ValveMfc1.Status"));
        }
    }
}
