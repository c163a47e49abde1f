/*
 * Exercises the UI's InvokeServiceClient and QueryDataServiceClient against the shared stack, with
 * PM brought to Idle in the constructor before each test. The first test runs a recipe through
 * DoOperation while a data collector runs, reads the run's samples through the query service,
 * aborts, and checks that the run is listed and marked Aborted. The second checks that refused
 * operations post a DefaultOPFA or DefaultWarning event giving the reason and leave PM Idle. The
 * third adds a leak check result, reads it from the service and from a freshly initialized
 * manager, deletes it through the service, and checks it is gone from both.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torrozo.Core.RT.DataCollection;
using Torrozo.Core.RT.Event;
using Torrozo.Core.RT.RecipeCenter;
using Torrozo.Core.Util;
using Torrozo.Triton160.Common;
using Torrozo.Triton160.RT.DataCenter;
using Torrozo.Triton160.RT.Module;
using Torrozo.Triton160.UI.WCF;
using Torrozo.Triton160.UI.Wcf;
using Xunit;

namespace Triton160.Tests
{
    /// <summary>
    /// The UI's service clients against WcfTests.Host, whose InvokeService reaches PM through
    /// RTEntity.Invoke.
    /// </summary>
    [Collection("IO")]
    public class InvokeTests
    {
        /// <summary>
        /// xUnit builds a new class instance for each test, so each test gets fresh clients.
        /// </summary>
        private readonly InvokeServiceClient _invoke = new InvokeServiceClient();
        private readonly QueryDataServiceClient _query = new QueryDataServiceClient();

        public InvokeTests()
        {
            PmTests.ToIdle();
        }

        /// <summary>
        /// Runs the operation and gives the events it posted.
        /// </summary>
        private List<EventItem> Do(string op, params object[] args)
        {
            // The list is locked because the event may fire on another thread.
            var seen = new List<EventItem>();
            Action<EventItem> onEvent = e => { lock (seen) seen.Add(e); };
            // Subscribing just before the call and unsubscribing right after means only events
            // fired before DoOperation returns are collected.
            Singleton<EventManager>.Instance.FireEvent += onEvent;
            _invoke.DoOperation(op, args);
            Singleton<EventManager>.Instance.FireEvent -= onEvent;
            return seen;
        }

        [Fact]
        public void RunRecipeRunsOnPmAndTheQueryServiceReadsTheRunAndItsSamples()
        {
            string name = "InvokeTest" + Guid.NewGuid().ToString("N").Substring(0, 8), lot = "LOT-" + name;
            const string key = "System.IoPressureMeter.PressureMeterChamber.Value", valve = "System.IoValve.ValveChamberPumping.Status";
            var store = Singleton<RecipeFileManager>.Instance;
            // A base pressure of 1 Pa keeps the run pumping in PreProcess.
            Assert.True(store.SaveRecipe("Triton160", name, "<TableRecipeData BasePressure=\"1\" PumpDownLimit=\"20\" PurgeActive=\"false\">"
                + "<Step Name=\"a\" Time=\"00:00:01\" Loop=\"\" EndBy=\"EndByStepTime\" Rf.SetPower=\"0\" MfcGas1.Ramp=\"20\" /></TableRecipeData>"));
            // Starting the window a second early keeps the run's entry inside the [from, now]
            // range used by the queries.
            DateTime from = DateTime.Now.AddSeconds(-1);
            // The collector runs for the length of the run and is terminated in the finally block.
            var collector = new DataCollectionManager();
            collector.Initialize(new RtDataCollectionCallback());
            try
            {
                _invoke.DoOperation("RunRecipe", name, lot);
                IoSimulatorTests.Until(() => PmTests.State == PMState.PreProcess);
                // Single requires exactly one log entry for this unique name and lot; its guid
                // keys the sample queries.
                string run = _query.GetHistoryDataLogList(from, DateTime.Now, name, lot).Single().RecipeRunGuid;
                IoSimulatorTests.Until(() => _query.GetHistoryData(new[] { key }, run).Any(x => x.value > 0));
                // An open valve is sampled as 1.
                IoSimulatorTests.Until(() => _query.GetHistoryData(new[] { valve }, run).Any(x => x.value == 1));
                _invoke.DoOperation("Abort");
                IoSimulatorTests.Until(() => PmTests.State == PMState.Idle);
            }
            finally
            {
                collector.Terminate();
                store.DeleteRecipe("Triton160", name);
            }
            // The recipe was already deleted in the finally block, yet the history still lists its
            // name.
            Assert.Contains(name, _query.GetHistoryRecipeList(from, DateTime.Now));
            Assert.Equal("Aborted", _query.GetHistoryDataLogList(from, DateTime.Now, name, lot).Single().RecipeResult);
        }

        [Fact]
        public void OperationsRefusedInAutoModeByChecksOrForAnUnknownRecipePostWhyAndLeavePmIdle()
        {
            var pm = Singleton<PMEntity>.Instance;
            Do("SetAutoMode");
            try
            {
                // Do returns once DoOperation does, so the switch into auto mode is awaited before
                // PumpDown is tried.
                IoSimulatorTests.Until(() => pm.IsAutoMode);
                Assert.Contains(Do("PumpDown"), e => e.EventEnum == "DefaultOPFA" && e.Description == "System in auto mode, can not do PumpDown");
            }
            finally
            {
                // Manual mode is restored in finally so that later tests do not run in auto mode.
                Do("SetManualMode");
            }
            IoSimulatorTests.Until(() => !pm.IsAutoMode);
            // The UI name SkipStep is refused in Idle with the text for PM's RecipeSkipStep.
            Assert.Contains(Do("SkipStep"), e => e.EventEnum == "DefaultOPFA" && e.Description.Contains("can not do RecipeSkipStep"));
            // A random Guid names a recipe that cannot exist, so the warning must name it.
            string name = Guid.NewGuid().ToString("N");
            Assert.Contains(Do("RunRecipe", name, "LOT"), e => e.EventEnum == "DefaultWarning" && e.Description.Contains(name));
            Assert.Equal(PMState.Idle, PmTests.State);
        }

        [Fact]
        public void LeakCheckResultDeleteRemovesTheResultTheQueryServiceListsFromTheFile()
        {
            // A random start pressure picks out this test's entry among others in the shared
            // result file.
            int start = new Random().Next(1000000);
            var date = new DateTime(2001, 2, 3, 4, 5, 6, 789);
            Singleton<LeakCheckResultManager>.Instance.AddLeakCheck(date, 10, start, 250, 0.0123456, "Succeed", "ChamberOnly");
            var item = _query.GetHistoryLeakCheck().Single(x => x.StartPressure == start);
            // The file, as RT reads it when it starts.
            var reloaded = new LeakCheckResultManager();
            reloaded.Initialize();
            var stored = reloaded.GetHistoryLeakCheck().Single(x => x.Id == item.Id);
            // The stored rate of 0.0123456 comes back as 0.01235, rounded to five decimals. The
            // other fields return as given.
            Assert.Equal(new object[] { date, 10, 250, 0.01235, "Succeed", "ChamberOnly" },
                new object[] { stored.Date, stored.LeakCheckTime, stored.StopPressure, stored.LeakRate, stored.LeakCheckStatus, stored.LeakCheckMode });

            // Deleting by Id removes the entry from the service's list, and initializing again
            // from the file no longer finds it.
            _invoke.DoOperation("LeakCheckResultDelete", item.Id);
            Assert.DoesNotContain(_query.GetHistoryLeakCheck(), x => x.StartPressure == start);
            reloaded.Initialize();
            Assert.DoesNotContain(reloaded.GetHistoryLeakCheck(), x => x.Id == item.Id);
        }
    }
}
