using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Torrozo.Common.Util;
using Torrozo.Core.RT.IOCore;
using Torrozo.Core.RT.Simulator;
using Torrozo.Core.Util;
using Torrozo.Triton160.Common;
using Torrozo.Triton160.RT.PLC;
using Xunit;

namespace Triton160.Tests
{
    [Collection("IO")]
    public class IoSimulatorTests
    {
        /// <summary>
        /// The IO layer on the real Config files and the simulator PLC, joined as RtApplication
        /// and InitRoutine do, once per process.
        /// </summary>
        internal static readonly Lazy<IOGroupManager> Io = new Lazy<IOGroupManager>(() =>
        {
            string cfg = PathManager.GetCfgDir();
            Assert.True(Singleton<IOGroupManager>.Instance.Initialize(
                new Dictionary<string, string> { { "local", cfg + "_ioDefineTriton160.xml" } }, cfg + "Interlock.triton160.xml",
                new Dictionary<string, int[]> { { "local", new[] { 20, 0, 2000, 1000 } } }, typeof(LogicDi).GetFields().Select(f => f.Name).ToList()));
            Assert.True(Singleton<PLCDummyEntity>.Instance.Initialize());
            return Singleton<IOGroupManager>.Instance;
        });

        internal static void Until(Func<bool> done)
        {
            var watch = Stopwatch.StartNew();
            while (!done())
            {
                Assert.True(watch.ElapsedMilliseconds < 4000, "timed out");
                Thread.Sleep(20);
            }
        }

        [Fact]
        public void SimulatorAnswersThePumpingValveAndAnMfcSetPoint()
        {
            var io = Io.Value;
            string reason;
            Until(() => io.GetAI("AI_Chamber_real_pressure_fb_") > 0);
            float pressure = io.GetAI("AI_Chamber_real_pressure_fb_");

            Assert.True(io.SetDO("DO_Pumping_valve_", true, out reason));
            Assert.True(io.SetAO("AO_MFC3_flow_setpoint", 50));
            Until(() => io.GetDI("DI_Pumping_valve_state_fb") && io.GetAI("AI_Chamber_real_pressure_fb_") < pressure - 4000);
            Until(() => io.GetAI("AI_MFC3_real_flow_fb") >= 50);
            Assert.True(io.GetAI("AI_MFC3_real_flow_fb") < 51);

            Assert.True(io.SetDO("DO_Pumping_valve_", false, out reason));
            Until(() => !io.GetDI("DI_Pumping_valve_state_fb"));
        }

        [Fact]
        public void InterlockRefusesRfOnWhileTheChamberDoorIsOpen()
        {
            var io = Io.Value;
            string reason;
            ExceptionCase.ExChamberDoorOpend = true;
            try
            {
                Until(() => !io.GetDI("DI_Chamber_door_sw"));
                Assert.False(io.SetDO("DO_RF_on_off", true, out reason));
                Assert.Contains("ChamberDoorClosed", reason);
                Assert.False(io.GetDO("DO_RF_on_off"));
                Assert.True(io.SetDO("DO_RF_on_off", false, out reason));
            }
            finally
            {
                ExceptionCase.ExChamberDoorOpend = false;
            }
            Until(() => io.GetDI("DI_Chamber_door_sw"));
            Assert.True(io.SetDO("DO_RF_on_off", true, out reason));
            Assert.True(io.SetDO("DO_RF_on_off", false, out reason));
        }
    }
}
