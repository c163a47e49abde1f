/*
 * Runs PM's jobs on the shared simulated stack and checks their effects on valves, MFCs, pressure,
 * events, data logs and database records. The constructor brings PM to Idle before each test. Sc
 * records the first value of each setting it changes, and Dispose restores those values and
 * deletes the recipe the test saved. Jobs are posted as RTEntity posts them, with Check first and
 * then PostMsg. Run waits for the "PM name ended" event and then for Idle. The recipe tests save a
 * two-step recipe whose base pressure sits just below the current chamber pressure, run it under a
 * lot name, and read DataLogManager and the SusceptorData table by run guid.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using Torrozo.Core.RT.DataCenter;
using Torrozo.Core.RT.DataCollection;
using Torrozo.Core.RT.DBCore;
using Torrozo.Core.RT.Device;
using Torrozo.Core.RT.Device.Unit;
using Torrozo.Core.RT.Event;
using Torrozo.Core.RT.RecipeCenter;
using Torrozo.Core.RT.SCCore;
using Torrozo.Core.RT.Simulator;
using Torrozo.Core.Util;
using Torrozo.RT;
using Torrozo.RT.Properties;
using Torrozo.Triton160.Common;
using Torrozo.Triton160.RT.DataCenter;
using Torrozo.Triton160.RT.Device;
using Torrozo.Triton160.RT.Module;
using Torrozo.Triton160.RT.Routine.PM;
using Xunit;

namespace Triton160.Tests
{
    /// <summary>
    /// The chamber's jobs on the simulator, posted to PM as RTEntity posts them (Check, then the
    /// message with the same arguments). Settings are made small so each job ends in seconds, and
    /// put back after each test.
    /// </summary>
    [Collection("IO")]
    public class PmTests : IDisposable
    {
        /// <summary>
        /// The module name used to save, load, check and delete recipes.
        /// </summary>
        private const string M = "Triton160";
        /// <summary>
        /// Holds only the first value seen for each key, so repeated Sc calls still restore the
        /// value from before the test.
        /// </summary>
        private readonly Dictionary<string, object> _saved = new Dictionary<string, object>();
        private string _recipe;

        public PmTests()
        {
            ToIdle();
        }

        /// <summary>
        /// Brings PM back to Idle from what a test left: a running job or Error.
        /// </summary>
        internal static void ToIdle()
        {
            Assert.NotNull(IoSimulatorTests.Io.Value);
            // Each message is posted only if Check accepts it in the current state, and refusals
            // are ignored. A running recipe takes RciepeAbort, a running job takes Abort, and
            // Error takes Reset.
            if (State != PMState.Idle)
                Array.ForEach(new[] { PMEntity.MSG.Abort, PMEntity.MSG.RciepeAbort, PMEntity.MSG.Reset }, msg => Post(msg));
            // A job being aborted may pass through cleanup first, so up to 30 s is allowed.
            IoSimulatorTests.Until(() => State == PMState.Idle, 30000);
        }

        /// <summary>
        /// Settings are restored first, then this test's recipe is deleted if one was saved.
        /// </summary>
        public void Dispose()
        {
            foreach (var item in _saved)
                SC.SetItemValue(item.Key, item.Value);
            if (_recipe != null)
                Singleton<RecipeFileManager>.Instance.DeleteRecipe(M, _recipe);
        }

        private static PMEntity Pm
        {
            get { return Singleton<PMEntity>.Instance; }
        }

        internal static PMState State
        {
            // Read from the value DATA publishes rather than from the entity; the published object
            // is unboxed to int and then cast to PMState.
            get { return (PMState)(int)DATA.Poll("PM", "CurrentModuleState"); }
        }

        private static double Pressure
        {
            get { return DeviceModel.PressureMeterChamber.Value; }
        }

        private void Sc(string name, object value)
        {
            if (!_saved.ContainsKey(name))
                _saved[name] = SC.GetItemValue(name);
            SC.SetItemValue(name, value);
        }

        /// <summary>
        /// Returns false without posting when Check refuses; the arguments reach Check and PostMsg
        /// unchanged.
        /// </summary>
        private static bool Post(PMEntity.MSG msg, params object[] args)
        {
            string reason;
            if (!Pm.Check((int)msg, out reason, args))
                return false;
            Pm.PostMsg(msg, args);
            return true;
        }

        /// <summary>
        /// Posts msg and waits for the routine's "PM name ended" and for Idle; the events seen.
        /// </summary>
        private static List<string> Run(string name, PMEntity.MSG msg, params object[] args)
        {
            var seen = new List<string>();
            // The handler may run on another thread, hence the lock; only descriptions are kept.
            Action<EventItem> onEvent = e => { lock (seen) seen.Add(e.Description); };
            Singleton<EventManager>.Instance.FireEvent += onEvent;
            try
            {
                Assert.True(Post(msg, args));
                // Up to 20 s for the exact ended text. The finally block unsubscribes even on
                // timeout, so the handler never keeps collecting.
                IoSimulatorTests.Until(() => { lock (seen) return seen.Contains("PM " + name + " ended"); }, 20000);
            }
            finally
            {
                Singleton<EventManager>.Instance.FireEvent -= onEvent;
            }
            // Idle is waited for separately after the ended event.
            IoSimulatorTests.Until(() => State == PMState.Idle);
            return seen;
        }

        private static void OpenPumping()
        {
            string reason;
            // Opens the pumping valve directly on the device and waits for its feedback, giving
            // later jobs a starting point with the chamber pumping.
            Assert.True(DeviceModel.ValveChamberPumping.TurnValve(true, out reason));
            IoSimulatorTests.Until(() => DeviceModel.ValveChamberPumping.Status);
        }

        [Fact]
        public void StartBringsPmToIdleOnTheSimulatorAndGivesTheRfMatchItsSettings()
        {
            var io = IoSimulatorTests.Io.Value;
            Assert.True(Pm.IsIdle && Pm.Running && Singleton<DeviceEntity>.Instance.Running);
            Sc("System_MatchMode", 0);
            Sc("System_MatchPositionC1", 40.0);
            Sc("System_MatchPositionC2", 60.0);
            // The three match settings appear as AO set points of 0, 40 and 60.
            RtInstance.SetDefaultConfig();
            Assert.Equal(new[] { 0f, 40f, 60f }, new[] { io.GetAO("AO_match_work_mode_setpoint"),
                io.GetAO("AO_match_C1_position_setpoint"), io.GetAO("AO_match_C2_position_setpoint") });
        }

        [Fact]
        public void PumpDownReachesBasePressureAndStopPumpDownClosesThePumpingValve()
        {
            // The target is 2000 below the current pressure but never below 300. At 50000 it is
            // 48000; at 1500 it is 300.
            double target = Math.Max(Pressure - 2000, 300);
            Sc("System_PumpBasePressure", target);
            Sc("System_PumpTimeLimit", 20.0);
            Run("Pump", PMEntity.MSG.PumpDown);
            // The pumping valve stays open after Pump ends.
            Assert.True(Pressure < target && DeviceModel.ValveChamberPumping.Status);

            Run("Stop Pump", PMEntity.MSG.StopPumpDown);
            Assert.False(DeviceModel.ValveChamberPumping.Status);
        }

        [Fact]
        public void VentClosesThePumpingValveAndLetsAirInThroughTheVentValve()
        {
            OpenPumping();
            Sc("System_VentTime", 0.0);
            double before = Pressure;
            Run("Vent", PMEntity.MSG.Vent);
            // The vent must raise the pressure by more than 1000 and leave both the pumping and
            // vent valves closed.
            Assert.True(Pressure > before + 1000);
            Assert.False(DeviceModel.ValveChamberPumping.Status || DeviceModel.ValveChamberVent.Status);
        }

        [Fact]
        public void CyclePurgePumpsAndVentsTheSetNumberOfTimesAndEndsPumping()
        {
            OpenPumping();
            // The current pressure is capped at 700000 and 1000 is added. At 20000 this gives a
            // pump pressure of 21000 and a vent pressure of 29000.
            int pump = (int)Math.Min(Pressure, 700000) + 1000;
            foreach (var item in new Dictionary<string, double> { { "CycleCount", 2 }, { "PumpPressure", pump }, { "VentPressure", pump + 8000 },
                { "PumpTimeLimit", 10 }, { "VentTimeLimit", 10 }, { "PumpStableTime", 0 }, { "VentStableTime", 0 } })
                Sc("ProcessConfig_Purge" + item.Key, item.Value);
            var seen = Run("Cycle Purge", PMEntity.MSG.CyclePurge);
            // Loop 2 seen and Loop 3 not seen means exactly CycleCount passes.
            Assert.Contains(seen, e => e.EndsWith(", Loop 2"));
            Assert.DoesNotContain(seen, e => e.EndsWith(", Loop 3"));
            Assert.True(Pressure < pump && DeviceModel.ValveChamberPumping.Status);
            Assert.False(DeviceModel.ValveChamberPurge.Status || DeviceModel.ValveProcessGasFinal.Status);
        }

        [Fact]
        public void GasFlowOpensTheLinesWithASetPointAndStopGasFlowShutsThem()
        {
            OpenPumping();
            Run("Gas Flow", PMEntity.MSG.GasFlow, 20.0, 0.0, 30.0, 0.0, 0.0);
            Assert.Equal(new[] { true, false, true, true }, new[] { DeviceModel.ValveMfc1.Status, DeviceModel.ValveMfc2.Status,
                DeviceModel.ValveMfc3.Status, DeviceModel.ValveProcessGasFinal.Status });
            // MFC3's feedback must come within 5 of 30.
            Assert.True(Math.Abs(DeviceModel.MfcGas3.FeedBack - 30) < 5 && DeviceModel.MfcGas1.SetPoint == 20);
            // Set points not given are zero: line 3 closes.
            Run("Gas Flow", PMEntity.MSG.GasFlow, 20.0);
            IoSimulatorTests.Until(() => !DeviceModel.ValveMfc3.Status);

            Run("Stop Gas Flow", PMEntity.MSG.StopGasFlow);
            Assert.Equal(0, DeviceModel.MfcGas3.SetPoint);
            IoSimulatorTests.Until(() => !DeviceModel.ValveMfc1.Status && !DeviceModel.ValveMfc3.Status && !DeviceModel.ValveProcessGasFinal.Status);
        }

        [Fact]
        public void RfPowerNeedsGasAndRunsRfForItsTimeThenShutsRfAndGas()
        {
            OpenPumping();
            Run("Stop Gas Flow", PMEntity.MSG.StopGasFlow);
            // Check accepts RfPower, but with no gas flowing PM is Idle 200 ms later and no RF run
            // is awaited.
            Assert.True(Post(PMEntity.MSG.RfPower, 1.0));
            Thread.Sleep(200);
            Assert.Equal(PMState.Idle, State);

            Run("Gas Flow", PMEntity.MSG.GasFlow, 20.0);
            var seen = Run("Rf PowerOn", PMEntity.MSG.RfPower, 1.0);
            // The event text shows RF stopped after its 1 s.
            Assert.Contains("PM Rf PowerOn: RF stop", seen);
            IoSimulatorTests.Until(() => !DeviceModel.Rf.IsRfOn && !DeviceModel.ValveMfc1.Status && !DeviceModel.ValveProcessGasFinal.Status);
        }

        [Fact]
        public void LeakCheckPumpsIsolatesTheChamberAndStoresItsResult()
        {
            Sc("System_PumpBasePressure", Math.Max(Pressure - 2000, 300));
            Sc("System_PumpTimeLimit", 20.0);
            var results = Singleton<LeakCheckResultManager>.Instance;
            DateTime start = DateTime.Now.AddSeconds(-1);
            Run("Leak Check", PMEntity.MSG.LeakCheck, "0", "0", "Pump_Vent", "True", "True", "False", "False", "False");
            Assert.False(DeviceModel.ValveChamberPumping.Status);
            Assert.True(DeviceModel.ValveProcessGasFinal.Status);
            var item = results.GetHistoryLeakCheck().Single(x => x.Date > start && x.LeakCheckMode == "Pump_Vent");
            // The third argument is the mode recorded with the result, which the query filters on.
            // The result is Finished with a time of 0.
            Assert.Equal(new object[] { "Finished", 0 }, new object[] { item.LeakCheckStatus, item.LeakCheckTime });
            // Deleted so the shared result file does not grow with each run.
            results.Delete(item.Id);
        }

        [Fact]
        public void LeakRateIsThePressureRisePerMinuteOfTheWait()
        {
            string reason;
            // Every IoValve is closed, and the feedback of all of them is awaited.
            foreach (var valve in DEVICE.GetDevice<IoValve>())
                Assert.True(valve.TurnValve(false, out reason));
            IoSimulatorTests.Until(() => !DEVICE.GetDevice<IoValve>().Any(v => v.Status));
            var forced = Singleton<AiForce>.Instance.ForceValues;
            // The routine is driven directly rather than through PM; its steps are called by hand.
            var routine = new LeakCheckRoutine("PM", "Leak Check");
            routine.Initialize();
            Assert.Equal(Torrozo.Core.RT.Routine.Result.RUN, routine.Start("1", "2", "ChamberOnly", "true", "true", "true", "true", "true"));
            try
            {
                forced["AI_Chamber_real_pressure_fb_"] = 1000;
                IoSimulatorTests.Until(() => Pressure == 1000);
                routine.DelayLeakCheck(1, "begin", 0, s => { }, s => { });
                forced["AI_Chamber_real_pressure_fb_"] = 1600;
                IoSimulatorTests.Until(() => Pressure == 1600);
                // Trace: the pressure rises from 1000 to 1600, a rise of 600. The stored time is
                // 2, and 600 / 2 gives the asserted rate of 300.
                routine.CalcLeakCheck(2, "rate", 120, s => { }, s => { });
            }
            finally
            {
                forced.Remove("AI_Chamber_real_pressure_fb_");
            }
            var results = Singleton<LeakCheckResultManager>.Instance;
            // Last picks the newest result with this pair of pressures.
            var item = results.GetHistoryLeakCheck().Last(x => x.StartPressure == 1000 && x.StopPressure == 1600);
            Assert.Equal(new object[] { 300.0, 2, "Finished" }, new object[] { item.LeakRate, item.LeakCheckTime, item.LeakCheckStatus });
            results.Delete(item.Id);
        }

        /// <summary>
        /// Saves (again) this test's recipe: step "one" of 2 s, step "two" of step2; with loop
        /// they are a loop of 2 passes.
        /// </summary>
        private string SaveRecipe(string step2, bool loop = false, bool purge = false)
        {
            // The name is created once per test and reused, so later calls overwrite the same
            // recipe; Dispose deletes it.
            string name = _recipe = _recipe ?? "PmTest" + Guid.NewGuid().ToString("N").Substring(0, 8);
            string step = "<Step Name=\"{0}\" Time=\"{1}\" Loop=\"{2}\" EndBy=\"EndByStepTime\" Rf.SetPower=\"0\" MfcGas1.Ramp=\"20\" />";
            Assert.True(Singleton<RecipeFileManager>.Instance.SaveRecipe(M, name, string.Format(
                "<TableRecipeData BasePressure=\"{0}\" PumpDownLimit=\"20\" PurgeActive=\"{1}\">{2}{3}</TableRecipeData>",
                Math.Max(Pressure - 2000, 300), purge ? "true" : "false",
                string.Format(step, "one", "00:00:02", loop ? "Loop 2" : ""), string.Format(step, "two", step2, loop ? "Loop End" : ""))));
            // A zero vent time shortens the job.
            Sc("System_VentTime", 0.0);
            return name;
        }

        /// <summary>
        /// As RTEntity runs a recipe: loaded and checked in the store, then posted with a lot name.
        /// </summary>
        private static void RunRecipe(string name, string lot)
        {
            var store = Singleton<RecipeFileManager>.Instance;
            string content = store.LoadRecipe(M, name, true);
            List<string> reasons;
            Assert.True(store.CheckRecipe(M, content, out reasons));
            Assert.True(Post(PMEntity.MSG.RunRecipe, name, content, lot));
            // Two remaining steps in Process means step one is running. 20 s covers the pump down
            // first.
            IoSimulatorTests.Until(() => State == PMState.Process && (int)DATA.Poll("PM", "RiepeRemainStep") == 2, 20000);
            // The step has started once its timer runs.
            Thread.Sleep(200);
        }

        private static DataLogItem Log(string name, string lot)
        {
            // Single requires exactly one log entry for this name and lot in the last five
            // minutes.
            return Singleton<DataLogManager>.Instance.GetHistoryDataLogList(DateTime.Now.AddMinutes(-5), DateTime.Now, name, lot).Single();
        }

        private static List<string> Records(Guid run)
        {
            // Returns the ItemType of each SusceptorData row for the run guid, passed as @p0.
            DataSet ds = DB.ExecuteDataset("SELECT \"ItemType\" FROM \"SusceptorData\" WHERE \"SusceptorId\" = @p0", run.ToString());
            return ds.Tables[0].Rows.Cast<DataRow>().Select(r => (string)r[0]).ToList();
        }

        [Fact]
        public void RunRecipePumpsRunsItsStepsWithASkipAndPostProcessesAndLogsTheRun()
        {
            // Step two lasts 10 minutes, so only the skip ends it.
            string name = SaveRecipe("00:10:00");
            var collector = new DataCollectionManager();
            collector.Initialize(new RtDataCollectionCallback());
            try
            {
                RunRecipe(name, "LOT-A");
                // 20 is the MfcGas1.Ramp value written into each step.
                Assert.Equal(20, DeviceModel.MfcGas1.SetPoint);
                Assert.True(Post(PMEntity.MSG.RecipeSkipStep));
                IoSimulatorTests.Until(() => State == PMState.Idle, 30000);
            }
            finally
            {
                collector.Terminate();
            }

            Guid run = Pm.CurrentRunningJob.RecipeRunId;
            var log = Log(name, "LOT-A");
            Assert.Equal(new object[] { run.ToString(), "Finished" }, new object[] { log.RecipeRunGuid, log.RecipeResult });
            // The log name ends with the recipe name and "-(0)".
            Assert.EndsWith(name + "-(0)", log.DataLogName);
            // Expected sequence: step one starts and is done, step two starts, the Recipe record,
            // the skip, the step done, and ProcessFinished.
            Assert.Equal(new[] { "ProcessStepStart", "ProcessStepDone", "ProcessStepStart", "Recipe", "ProcessStepSkipped", "ProcessStepDone", "ProcessFinished" },
                Records(run).Where(t => t.StartsWith("Process") || t == "Recipe"));
            var flow = Singleton<DataLogManager>.Instance.GetHistoryData(new[] { "System.IoMfc.MfcGas1.SetPoint" }, run.ToString());
            // The collected set point history holds the 20 even though the live set point is back
            // to 0 at the end.
            Assert.Contains(flow, x => x.value == 20);
            Assert.Equal(0, DeviceModel.MfcGas1.SetPoint);
            IoSimulatorTests.Until(() => !DeviceModel.ValveChamberPumping.Status && !DeviceModel.ValveChamberVent.Status);
        }

        [Fact]
        public void RecipeAbortCleansUpThroughPostProcessAndLogsTheRunAsAborted()
        {
            string name = SaveRecipe("00:10:00", true);
            RunRecipe(name, "LOT-B");
            Assert.True(Post(PMEntity.MSG.RciepeAbort));
            // An abort passes through PostProcess before Idle.
            IoSimulatorTests.Until(() => State == PMState.PostProcess);
            IoSimulatorTests.Until(() => State == PMState.Idle, 30000);
            Assert.Equal(0, DeviceModel.MfcGas1.SetPoint);

            Guid run = Pm.CurrentRunningJob.RecipeRunId;
            Assert.Equal("Aborted", Log(name, "LOT-B").RecipeResult);
            // Two ProcessAborted records and no ProcessFinished record.
            Assert.Equal(new[] { "ProcessAborted", "ProcessAborted" }, Records(run).Where(t => t.StartsWith("ProcessA") || t == "ProcessFinished"));

            // The loop aborted in its first pass leaves the next run both of its passes.
            RunRecipe(SaveRecipe("00:00:01", true), "LOT-B2");
            IoSimulatorTests.Until(() => State == PMState.Idle, 40000);
            // 2 steps times 2 passes gives 4 step starts.
            Assert.Equal(4, Records(Pm.CurrentRunningJob.RecipeRunId).Count(t => t == "ProcessStepStart"));
        }

        [Fact]
        public void AFailedPostProcessEndsInError()
        {
            Sc("ProcessConfig_PurgeCycleCount", 1.0);
            Sc("ProcessConfig_PurgePumpPressure", 1.0);
            Sc("ProcessConfig_PurgePumpTimeLimit", 1.0);
            // The recipe has purge on, and the purge settings ask for one cycle down to 1 within 1
            // s. The post-process purge cannot meet this, and PM ends in Error.
            RunRecipe(SaveRecipe("00:00:01", false, true), "LOT-E");
            IoSimulatorTests.Until(() => State == PMState.PostProcess, 20000);
            IoSimulatorTests.Until(() => State != PMState.PostProcess, 30000);
            Assert.Equal(PMState.Error, State);
        }

        [Fact]
        public void RecipeThatDoesNotParseIsNotRun()
        {
            List<string> reasons;
            Assert.False(Singleton<RecipeFileManager>.Instance.CheckRecipe(M, "no recipe", out reasons));
            // Check accepts RunRecipe whatever the content. PM reports the load failure through
            // RiepeStatus, stays Idle and keeps no job.
            Assert.True(Post(PMEntity.MSG.RunRecipe, "x", "no recipe", "LOT-C"));
            IoSimulatorTests.Until(() => (string)DATA.Poll("PM", "RiepeStatus") == Resources.PMEntity_fProcessLoadRecipe_LoadingRecipeFileFailed);
            Assert.Equal(PMState.Idle, State);
            Assert.Null(Pm.CurrentRunningJob);
        }

        [Fact]
        public void AbortStopsARunningJobAndReturnsToIdle()
        {
            // A base pressure of 1 with a 60 s limit keeps PumpDown running until Abort.
            Sc("System_PumpBasePressure", 1.0);
            Sc("System_PumpTimeLimit", 60.0);
            Assert.True(Post(PMEntity.MSG.PumpDown));
            IoSimulatorTests.Until(() => State == PMState.PumpDown && DeviceModel.ValveChamberPumping.Status);
            Assert.True(Post(PMEntity.MSG.Abort));
            IoSimulatorTests.Until(() => State == PMState.Idle && !DeviceModel.ValveChamberPumping.Status);
        }

        [Fact]
        public void AutoAndManualModeAreSwitchedInIdle()
        {
            Assert.True(Post(PMEntity.MSG.SetAutoMode));
            // EquipmentMode reads 0 in auto mode and 1 in manual.
            IoSimulatorTests.Until(() => (bool)DATA.Poll("PM", "IsAutoMode") && (int)DATA.Poll("EquipmentMode") == 0);
            Assert.True(Post(PMEntity.MSG.SetManualMode));
            IoSimulatorTests.Until(() => !Pm.IsAutoMode && (int)DATA.Poll("EquipmentMode") == 1);
        }

        [Fact]
        public void AnAlarmDuringARunGoesToErrorWhereOnlyResetIsTakenAndTheRunIsLoggedAsAborted()
        {
            string reason;
            Assert.False(Pm.Check((int)PMEntity.MSG.RecipeSkipStep, out reason));
            Assert.Contains("can not do RecipeSkipStep", reason);
            // Because || stops at the first true, all three posts must be refused for the
            // assertion to pass; none of them has an Idle rule.
            Assert.False(Post(PMEntity.MSG.RciepeAbort) || Post(PMEntity.MSG.Abort) || Post(PMEntity.MSG.Process));

            string name = SaveRecipe("00:10:00");
            RunRecipe(name, "LOT-D");
            // During a recipe run, a second RunRecipe and a plain Abort are both refused.
            Assert.False(Post(PMEntity.MSG.RunRecipe, name, "", "") || Post(PMEntity.MSG.Abort));
            // An alarm event, which RTEntity forwards to PM.
            EV.PostMessage("PM", EventEnum.DefaultAlarm, "test alarm");
            IoSimulatorTests.Until(() => State == PMState.Error);
            // In Error, PumpDown and SetAutoMode are refused and only Reset is taken.
            Assert.False(Post(PMEntity.MSG.PumpDown) || Post(PMEntity.MSG.SetAutoMode));
            Assert.True(Post(PMEntity.MSG.Reset));
            IoSimulatorTests.Until(() => State == PMState.Idle);
            var log = Log(name, "LOT-D");
            Assert.Equal("Aborted", log.RecipeResult);
            // The aborted run still gets an end time.
            Assert.NotEqual("", log.ProcessEndTime);
        }

        [Fact]
        public void FailedRoutineGoesBackToIdleAndAFailedLeakCheckAlarmsToError()
        {
            Sc("System_PumpBasePressure", 1.0);
            // A base pressure of 1 cannot be reached in 1 s. PumpDown then fails back to Idle, not
            // to Error.
            Sc("System_PumpTimeLimit", 1.0);
            Assert.True(Post(PMEntity.MSG.PumpDown));
            IoSimulatorTests.Until(() => State == PMState.PumpDown);
            IoSimulatorTests.Until(() => State == PMState.Idle);

            // The routine's alarm reaches PM through RTEntity.
            Assert.True(Post(PMEntity.MSG.LeakCheck, "0", "0", "ChamberOnly", "True", "True", "True", "True", "True"));
            IoSimulatorTests.Until(() => State == PMState.LeakCheck);
            // Unlike the failed pump down, this leak check run ends PM in Error, which Reset
            // clears.
            IoSimulatorTests.Until(() => State == PMState.Error);
            Assert.True(Post(PMEntity.MSG.Reset));
            IoSimulatorTests.Until(() => State == PMState.Idle);
        }
    }
}
