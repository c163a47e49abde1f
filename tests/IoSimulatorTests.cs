/*
 * Holds the process-wide simulated RT stack that the "IO" collection shares, and an Until helper
 * the other test classes also use. The Lazy builds the stack on first access in the order its
 * summary gives. It fails that first caller if simulator mode is off or PM does not reach Idle
 * within 10 s, and later callers get the same IOGroupManager. The tests work through IO names:
 * they force an analog input through AiForce, set outputs, and wait for the simulator's feedback,
 * the interlock's refusal and the values DATA publishes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using Torrozo.Common.Util;
using Torrozo.Core.RT.DataCenter;
using Torrozo.Core.RT.Event;
using Torrozo.Core.RT.IOCore;
using Torrozo.Core.RT.RecipeCenter;
using Torrozo.Core.RT.SCCore;
using Torrozo.Core.RT.Simulator;
using Torrozo.Core.Util;
using Torrozo.RT;
using Torrozo.Triton160.Common;
using Torrozo.Triton160.RT.Device;
using Torrozo.Triton160.RT.Module;
using Torrozo.Triton160.RT.PLC;
using Xunit;

namespace Triton160.Tests
{
    [Collection("IO")]
    public class IoSimulatorTests
    {
        /// <summary>
        /// The whole RT stack once per process, started as RtApplication does (database, events,
        /// recipes, settings, IO layer, devices) and then RTEntity: RouteManager's simulator PLC,
        /// device entity and PM (sent to Idle), RT's operations and the alarms forwarded to PM.
        /// </summary>
        internal static readonly Lazy<IOGroupManager> Io = new Lazy<IOGroupManager>(() =>
        {
            string cfg = PathManager.GetCfgDir();
            // Runs DatabaseTests' static constructor without touching any of its members, so the
            // database step happens first.
            RuntimeHelpers.RunClassConstructor(typeof(DatabaseTests).TypeHandle);
            Singleton<EventManager>.Instance.Initialize(cfg + "EventDefine.xml", true, false, false, cfg + "RtEventDefine.xml");
            Singleton<RecipeFileManager>.Instance.Initialize(new RtRecipeFileContext());
            Assert.True(Singleton<SCManager>.Instance.Initialize());
            // Every test here relies on the simulator answering outputs, so the stack refuses to
            // start when this setting is off.
            Assert.True(SC.GetValue<bool>("System_IsSimulatorMode"));
            Singleton<LeakCheckResultManager>.Instance.Initialize();
            Assert.True(Singleton<IOGroupManager>.Instance.Initialize(
                new Dictionary<string, string> { { "local", cfg + "_ioDefineTriton160.xml" } }, cfg + "Interlock.triton160.xml",
                new Dictionary<string, int[]> { { "local", new[] { 20, 0, 2000, 1000 } } }, typeof(LogicDi).GetFields().Select(f => f.Name).ToList()));
            Singleton<DeviceManager>.Instance.Initialize(cfg + "DeviceModel.Hz.xml", "Triton160");
            Singleton<RTEntity>.Instance.Initialize();
            // PM gets 10 s to reach Idle, more than the 4 s default.
            Until(() => Singleton<PMEntity>.Instance.IsIdle, 10000);
            Assert.True(Singleton<PLCDummyEntity>.Instance.Running && Singleton<DeviceEntity>.Instance.Running);
            return Singleton<IOGroupManager>.Instance;
        });

        /// <summary>
        /// Polls every 20 ms and fails the test with "timed out" after ms milliseconds, 4000 by
        /// default.
        /// </summary>
        internal static void Until(Func<bool> done, int ms = 4000)
        {
            var watch = Stopwatch.StartNew();
            while (!done())
            {
                Assert.True(watch.ElapsedMilliseconds < ms, "timed out");
                Thread.Sleep(20);
            }
        }

        [Fact]
        public void SimulatorAnswersThePumpingValveAndAnMfcSetPoint()
        {
            var io = Io.Value;
            string reason;
            // The chamber is put at 50000, whatever the jobs before left.
            Singleton<AiForce>.Instance.ForceValues["AI_Chamber_real_pressure_fb_"] = 50000;
            Until(() => io.GetAI("AI_Chamber_real_pressure_fb_") >= 45000);
            // Once the force is removed the simulator's own model takes over from about 50000;
            // pressure is the starting point for the drop check.
            Singleton<AiForce>.Instance.ForceValues.Remove("AI_Chamber_real_pressure_fb_");
            float pressure = io.GetAI("AI_Chamber_real_pressure_fb_");

            Assert.True(io.SetDO("DO_Pumping_valve_", true, out reason));
            Assert.True(io.SetAO("AO_MFC3_flow_setpoint", 50));
            // Needs both the valve's feedback and a pressure fall of more than 4000 from the
            // starting point.
            Until(() => io.GetDI("DI_Pumping_valve_state_fb") && io.GetAI("AI_Chamber_real_pressure_fb_") < pressure - 4000);
            Until(() => io.GetAI("AI_MFC3_real_flow_fb") >= 50);
            // The MFC feedback must settle within 1 of the 50 set point.
            Assert.True(io.GetAI("AI_MFC3_real_flow_fb") < 51);

            Assert.True(io.SetDO("DO_Pumping_valve_", false, out reason));
            Until(() => !io.GetDI("DI_Pumping_valve_state_fb"));
        }

        [Fact]
        public void InterlockRefusesRfOnWhileTheChamberDoorIsOpen()
        {
            var io = Io.Value;
            string reason;
            // The flag makes the simulator open the door, and the door switch input then reads
            // false.
            ExceptionCase.ExChamberDoorOpend = true;
            try
            {
                Until(() => !io.GetDI("DI_Chamber_door_sw"));
                // The interlock refuses RF on and names ChamberDoorClosed in the reason. Turning
                // RF off is still allowed.
                Assert.False(io.SetDO("DO_RF_on_off", true, out reason));
                Assert.Contains("ChamberDoorClosed", reason);
                Assert.False(io.GetDO("DO_RF_on_off"));
                Assert.True(io.SetDO("DO_RF_on_off", false, out reason));
            }
            finally
            {
                // Reset in finally so the door closes even after a failed assertion; otherwise
                // later RF-on calls would be refused.
                ExceptionCase.ExChamberDoorOpend = false;
            }
            Until(() => io.GetDI("DI_Chamber_door_sw"));
            Assert.True(io.SetDO("DO_RF_on_off", true, out reason));
            Assert.True(io.SetDO("DO_RF_on_off", false, out reason));
        }

        [Fact]
        public void RtPublishesEachIoValueUnderItsName()
        {
            var io = Io.Value;
            string reason;
            string[] keys = { "DI_Chamber_door_sw", "DO_Pumping_valve_", "AI_Chamber_real_pressure_fb_" };
            // 12345 is forced so the published value can be told apart from the simulator's own.
            Singleton<AiForce>.Instance.ForceValues[keys[2]] = 12345;
            try
            {
                Assert.True(io.SetDO(keys[1], true, out reason));
                Until(() => (float)DATA.Poll(keys[2]) == 12345);
                // PollData returns values in key order: door switch closed, pumping valve on, and
                // the analog value as a float.
                Assert.Equal(new object[] { true, true, 12345f }, DATA.PollData(keys).Values);
            }
            finally
            {
                Singleton<AiForce>.Instance.ForceValues.Remove(keys[2]);
                io.SetDO(keys[1], false, out reason);
            }
        }
    }
}
