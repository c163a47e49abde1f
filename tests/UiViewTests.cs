/*
 * Drives the recipe editor, event history and data analysis view models against RT's services and
 * database. The recipe test edits the Example recipe in a step table, saves it under a random
 * name, checks that RT accepts it and reloads it. The history test seeds events around one day and
 * expects only that day's, newest first. The analysis test starts a recorded run, collects
 * simulator samples and reads them back for that run.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Runtime.CompilerServices;
using Torrozo.Core.RT.DataCollection;
using Torrozo.Core.RT.DBCore;
using Torrozo.Core.RT.Event;
using Torrozo.Core.RT.Job;
using Torrozo.Core.RT.RecipeCenter;
using Torrozo.Core.Util;
using Torrozo.RT;
using Torrozo.Triton160.Common;
using Torrozo.Triton160.RT.DataCenter;
using Torrozo.Triton160.RT.Routine.Process;
using Torrozo.UI.RecipeEditor;
using Torrozo.Triton160.UI.Config;
using Torrozo.Triton160.UI.ViewModel;
using Triton160.UI.ViewModel;
using Xunit;

namespace Triton160.Tests
{
    /// <summary>
    /// The recipe editor, the event history and the data analysis of the UI against RT's services
    /// and database.
    /// </summary>
    public partial class UiTests
    {
        /// <summary>
        /// Through the UI's recipe store, RT's RecipeService.
        /// </summary>
        [Fact]
        public void TheRecipeEditorEditsAStoreRecipeAndSavesOneRtAccepts()
        {
            const string M = "Triton160";
            var rt = Singleton<RecipeFileManager>.Instance;
            rt.Initialize(new RtRecipeFileContext());
            var store = new UiRecipeManager();
            // The format XML describes the table's rows and is needed by every table Load.
            string name = "U" + Guid.NewGuid().ToString("N"), format = store.GetRecipeFormatXml(M);
            var table = new RecipeTable();
            // Returns the step values of the row for one control; Single throws unless exactly one
            // row matches.
            Func<string, IEnumerable<string>> values = c => table.Single(r => r.ControlName == c).Values;

            Assert.Contains("Example", store.GetRecipes(M, false));
            // The test treats an empty return from Load as a load with no error.
            Assert.Equal("", table.Load(format, store.LoadRecipe(M, "Example")));
            // Index 1 is the second step, since StepNo starts at "1".
            table.Single(r => r.ControlName == "Rf.SetPower").Values[1] = "150";
            table.EditSteps("Add");
            // Undo removes the added step, leaving three; Redo brings it back, so the saved recipe
            // has four steps.
            table.Undo();
            Assert.Equal(new[] { "1", "2", "3" }, values("StepNo"));
            table.Redo();
            Assert.True(store.SaveAsRecipe(M, name, table.ToXml()));

            string saved = store.LoadRecipe(M, name);
            List<string> reasons;
            // If the check fails, the assertion message lists RT's reasons; reasons may be null.
            Assert.True(rt.CheckRecipe(M, saved, out reasons), string.Join(";", reasons ?? new List<string>()));
            Assert.Equal("", table.Load(format, saved));
            Assert.Equal(new[] { "0", "150", "0", "0" }, values("Rf.SetPower"));
            // Skip(1) drops step 1: step 2 shows "Loop 2", step 3 "Loop End" and the added step 4
            // is blank.
            Assert.Equal(new[] { "Loop 2", "Loop End", "" }, values("Loop").Skip(1));
            Assert.True(store.DeleteRecipe(M, name));
            Assert.DoesNotContain(name, store.GetRecipes(M, true));
        }

        [Fact]
        public void TheEventHistoryShowsTheEventsOfTheChosenDaysNewestFirst()
        {
            // Forces DatabaseTests' static constructor to run before the database is used here.
            RuntimeHelpers.RunClassConstructor(typeof(DatabaseTests).TypeHandle);
            var db = Singleton<DatabaseManager>.Instance;
            var day = new DateTime(2001, 3, 4);
            // Clears a window wider than the seeded rows, so reruns start from the same data.
            db.ExecuteNonQuery("DELETE FROM \"EventData\" WHERE \"OccuringTime\" BETWEEN @p0 AND @p1", day.AddDays(-1), day.AddDays(2));
            // Seeds four events: a second before the day, 09:00 and 23:00 on the day, and the next
            // midnight; each description is "dd HH".
            foreach (var time in new[] { day.AddSeconds(-1), day.AddHours(9), day.AddHours(23), day.AddDays(1) })
                db.ExecuteNonQuery("INSERT INTO \"EventData\" (\"OccuringTime\", \"Type\", \"Level\", \"Description\") VALUES (@p0, 'Log', 'Info', @p1)", time, time.ToString("dd HH"));

            var events = new JetEventViewModel() { BeginDate = day, EndDate = day };
            events.UpdateEvents();
            // With both dates set to the day, only its two events appear, 23:00 first.
            Assert.Equal(new[] { "04 23", "04 09" }, events.Events.Select(e => e.Description));
        }

        /// <summary>
        /// A run written by RT's recorder as a recipe starts, sampled by its collector from the
        /// simulator.
        /// </summary>
        [Fact]
        public void TheDataAnalysisContextGivesTheRunsOfARangeAndTheSampledValuesOfOne()
        {
            // Reading the value makes sure the simulator is running before any sampling.
            Assert.NotNull(IoSimulatorTests.Io.Value);
            var job = new JobInfo { RecipeBaseName = "Example", LotId = "LOT-" + Guid.NewGuid().ToString("N"), ProcessStartTime = DateTime.Now };
            Singleton<ProcessRecorder>.Instance.BeginNewProcess(job);
            // The keys are the data elements of the UI's config, which its start reads.
            Singleton<SystemConfigManager>.Instance.Initialize();
            var context = new JetDataAnalysisContext();
            // Finds the run by its guid in a window starting a second before it began.
            var run = context.GetRuns(job.ProcessStartTime.AddSeconds(-1), DateTime.Now).Cast<DataLogItem>().Single(x => x.RecipeRunGuid == job.RecipeRunId.ToString());
            var collector = new DataCollectionManager();
            collector.Initialize(new RtDataCollectionCallback());
            DataTable data = null;
            try
            {
                // Polls until the collector has written at least one row for the run.
                IoSimulatorTests.Until(() => (data = context.GetData(run)).Rows.Count > 0);
            }
            finally
            {
                // The collector is stopped in finally even if polling gives up.
                collector.Terminate();
            }
            Assert.Equal(new[] { "Example", job.LotId }, new[] { run.RecipeName, run.LotName });
            // The chamber pressure column reads as a float and must be positive.
            Assert.True((float)data.Rows[0]["System.IoPressureMeter.PressureMeterChamber.Value"] > 0);
        }
    }
}
