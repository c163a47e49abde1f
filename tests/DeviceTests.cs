using System;
using System.Collections.Generic;
using System.Threading;
using Torrozo.Common.Util;
using Torrozo.Core.RT.DataCenter;
using Torrozo.Core.RT.Device;
using Torrozo.Core.RT.Device.Unit;
using Torrozo.Core.RT.Event;
using Torrozo.Core.RT.IOCore;
using Torrozo.Core.RT.SCCore;
using Torrozo.Core.RT.Simulator;
using Torrozo.Core.Util;
using Torrozo.Triton160.Common;
using Torrozo.Triton160.RT.Device;
using Torrozo.Triton160.UI.Config;
using Xunit;

namespace Triton160.Tests
{
    [Collection("IO")]
    public class DeviceTests
    {
        private static int _pmState = (int)PMState.Idle;

        /// <summary>
        /// The devices of the real Config/DeviceModel.Hz.xml on the simulator's IO, monitored by the
        /// running device entity, as RtApplication and InitRoutine start them; a fake PM state.
        /// </summary>
        private static readonly Lazy<IOGroupManager> Io = new Lazy<IOGroupManager>(() =>
        {
            var io = IoSimulatorTests.Io.Value;
            Assert.True(Singleton<SCManager>.Instance.Initialize());
            Singleton<EventManager>.Instance.Initialize(PathManager.GetCfgDir() + "EventDefine.xml", true, false, false, PathManager.GetCfgDir() + "RtEventDefine.xml");
            DATA.Subscribe("PM", "CurrentModuleState", () => _pmState);
            Singleton<DeviceManager>.Instance.Initialize(PathManager.GetCfgDir() + "DeviceModel.Hz.xml", "Triton160");
            Singleton<DeviceEntity>.Instance.Initialize();
            IoSimulatorTests.Until(() => Singleton<DeviceEntity>.Instance.Running);
            return io;
        });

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
            Assert.Same(DeviceModel.ValveMfc1, DEVICE.GetDevice<IoValve>("ValveMfc1"));
            Assert.Null(DEVICE.GetDevice<IoMfc>("ValveMfc1"));
            Assert.Null(DEVICE.GetDevice<IoValve>(TritonDevice.T160.ToString()));

            Lights(io, false, true, false, false);
            Assert.True(DeviceModel.ValveMfc1.TurnValve(true, out reason));
            Lights(io, false, false, true, false);
            Assert.True(DeviceModel.ValveMfc1.TurnValve(false, out reason));
            Lights(io, false, true, false, false);

            _pmState = (int)PMState.Error;
            try
            {
                Lights(io, true, false, false, true);
                Assert.True(DEVICE.Do("SignalTower.Reset", 0, true));
                Thread.Sleep(300);
                Lights(io, true, false, false, false);
                // An alarm reset of the device layer clears the silence: a lasting Error sounds again.
                Singleton<DeviceEntity>.Instance.PostMsg(DeviceEntity.MSG.ResetAlarm);
                Lights(io, true, false, false, true);
            }
            finally
            {
                _pmState = (int)PMState.Idle;
            }
            Lights(io, false, true, false, false);
        }

        [Fact]
        public void ValveWhoseFeedbackNeverComesPostsAnAlarm()
        {
            var io = Io.Value;
            var alarms = new List<EventItem>();
            Action<EventItem> onAlarm = e => { lock (alarms) alarms.Add(e); };
            string reason;
            SC.SetItemValue("System_ValveFeedbackAlarmTime", 0.5);
            Singleton<DiForce>.Instance.ForceValues["DI_Chamber_purge_valve_state_fb"] = false;
            Singleton<EventManager>.Instance.OnAlarmEvent += onAlarm;
            try
            {
                Assert.True(DeviceModel.ValveChamberPurge.TurnValve(true, out reason));
                IoSimulatorTests.Until(() => { lock (alarms) return alarms.Exists(e => e.Level == EventLevel.Alarm && e.Description.StartsWith("ValveChamberPurge:")); });
                Assert.False(DeviceModel.ValveChamberPurge.Status);
            }
            finally
            {
                Singleton<EventManager>.Instance.OnAlarmEvent -= onAlarm;
                DeviceModel.ValveChamberPurge.TurnValve(false, out reason);
                Singleton<DiForce>.Instance.ForceValues.Remove("DI_Chamber_purge_valve_state_fb");
                SC.SetItemValue("System_ValveFeedbackAlarmTime", 10);
            }
        }

        [Fact]
        public void TheUisChartKeysAndIoNamesAreThoseRtPublishesAndUses()
        {
            var io = Io.Value;
            // A chart key RT does not publish is a missing data-log column, which empties the chart.
            Singleton<SystemConfigManager>.Instance.Initialize();
            var keys = Singleton<DataManager>.Instance.GetKeys();
            Assert.All(Singleton<SystemConfigManager>.Instance.GetMonitorDataList(), item => Assert.Contains(item.Item1, keys));
            Assert.Equal(io.GetIONameList("local", IOType.AO), IO.GetIONameList(IOType.AO));
        }
    }
}
