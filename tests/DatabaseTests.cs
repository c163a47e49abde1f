/*
 * Integration tests against a PostgreSQL database that the static constructor sets up once for the
 * class. One test seeds RecipeRunHistory rows and a per-day DataPump sample table, then checks how
 * DataLogManager lists runs and reads their samples. Another checks that a write made inside an
 * uncompleted TransactionScope is still committed. The last posts every event and follows each one
 * through the fire and alarm handlers, the alarm list, clearing and the EventData table. Being in
 * the "IO" collection, these tests run one at a time with DeviceTests and share the PM and
 * simulator state.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Transactions;
using Torrozo.Common.Util;
using Torrozo.Core.RT.DBCore;
using Torrozo.Core.RT.Event;
using Torrozo.Core.Util;
using Torrozo.Triton160.Common;
using Torrozo.Triton160.RT.Module;
using Xunit;

namespace Triton160.Tests
{
    /// <summary>
    /// Against the PostgreSQL of scripts/setup.sh, in a database of their own. With the RT stack
    /// they share PM: its alarms go there.
    /// </summary>
    [Collection("IO")]
    public partial class DatabaseTests
    {
        /// <summary>
        /// Runs once, before the first test of this class, so every test here uses the same
        /// DatabaseManager, database and SqlUpdate.sql script.
        /// </summary>
        static DatabaseTests()
        {
            Singleton<DatabaseManager>.Instance.Initialize("Host=127.0.0.1;Port=5432;Username=postgres;Password=postgres",
                "triton160test", PathManager.GetCfgDir() + "SqlUpdate.sql");
        }

        [Fact]
        public void DataLogListsRunsByRangeRecipeAndLotAndReadsTheSamplesOfOneRun()
        {
            var db = Singleton<DatabaseManager>.Instance;
            var day = new DateTime(2001, 2, 3);
            // Every row this test adds begins on 2001-02-03, so deleting runs begun before 2002
            // clears leftovers from earlier runs without touching later runs.
            db.ExecuteNonQuery("DELETE FROM \"RecipeRunHistory\" WHERE \"ProcessBeginTime\" < '2002-01-01'");
            string run = "INSERT INTO \"RecipeRunHistory\" (\"RecipeRunGuid\", \"RecipeName\", \"SusceptorId\", \"ProcessBeginTime\", \"ProcessEndTime\") VALUES (@p0, @p1, @p2, @p3, @p4)";
            // Runs: a (R1, LOT-7) covers 10:00 to 10:00:01; b (R2) starts at 11:00 with no end; c
            // (R1, LOT-8) covers 12:00 to 13:00; d (R3, LOT-7) starts 1 ms after 12:00 with no
            // end.
            db.ExecuteNonQuery(run, "a", "R1", "LOT-7", day.AddHours(10), day.AddHours(10).AddSeconds(1));
            db.ExecuteNonQuery(run, "b", "R2", "X", day.AddHours(11), null);
            db.ExecuteNonQuery(run, "c", "R1", "LOT-8", day.AddHours(12), day.AddHours(13));
            db.ExecuteNonQuery(run, "d", "R3", "LOT-7", day.AddHours(12).AddMilliseconds(1), null);
            // The sample table is named by the day as yyyyMMdd, with time in DateTime ticks and
            // one column for each logged item.
            db.ExecuteNonQuery("DROP TABLE IF EXISTS \"20010203.DataPump\"; CREATE TABLE \"20010203.DataPump\" (time bigint, \"S.V\" real, \"S.F\" boolean)");
            string sample = "INSERT INTO \"20010203.DataPump\" VALUES (@p0, @p1, @p2)";
            DateTime a = day.AddHours(10);
            db.ExecuteNonQuery(sample, a.Ticks, 9f, true);
            db.ExecuteNonQuery(sample, a.AddMilliseconds(500).Ticks, 1.5f, true);
            db.ExecuteNonQuery(sample, a.AddSeconds(1).Ticks, null, false);
            db.ExecuteNonQuery(sample, a.AddSeconds(2).Ticks, 9f, true);
            // At 23:00 this sample lies outside runs a, c and d, so only run b, which has no end
            // time, can reach it.
            db.ExecuteNonQuery(sample, day.AddHours(23).Ticks, 2f, null);
            var logs = Singleton<DataLogManager>.Instance;

            // With the range 10:00 to 12:00, R1 comes from run a and R2 from run b. Run d starts 1
            // ms after the end, so R3 is left out, and R1 is listed once although run c also
            // matches.
            Assert.Equal(new[] { "R1", "R2" }, logs.GetHistoryRecipeList(day.AddHours(10), day.AddHours(12)));
            // A null lot sets no lot filter, so both R1 runs are returned.
            Assert.Equal(new[] { "a", "c" }, logs.GetHistoryDataLogList(day, day.AddDays(1), "R1", null).Select(x => x.RecipeRunGuid));
            // An empty recipe sets no recipe filter, so both LOT-7 runs are returned.
            Assert.Equal(new[] { "a", "d" }, logs.GetHistoryDataLogList(day, day.AddDays(1), "", "LOT-7").Select(x => x.RecipeRunGuid));
            // Run b has no end time, so its ProcessEndTime is read as an empty string. An empty
            // lot filters nothing.
            Assert.Equal("", logs.GetHistoryDataLogList(day, day.AddDays(1), "R2", "").Single().ProcessEndTime);

            // Begin time excluded, end time included; a missing value and false are 0, true is 1.
            var samples = logs.GetHistoryData(new[] { "S.V", "S.F" }, "a");
            // Of the samples at 10:00, 10:00:00.5, 10:00:01 and 10:00:02, only the middle two fall
            // in run a. Each of those rows gives one item per requested column, in the order the
            // names are given.
            Assert.Equal(new[] { "S.V=1.5", "S.F=1", "S.V=0", "S.F=0" }, samples.Select(x => x.dbName + "=" + x.value));
            // samples[3] is S.F of the 10:00:01 row, and its time is converted back from the
            // stored ticks.
            Assert.Equal(a.AddSeconds(1), samples[3].dateTime);
            // A run without an end time is read to the end of its day.
            Assert.Equal(new[] { "S.V=2", "S.F=0" }, logs.GetHistoryData(new[] { "S.V", "S.F" }, "b").Select(x => x.dbName + "=" + x.value));
        }

        /// <summary>
        /// Under Mono, opening a WCF host or channel leaves an ambient transaction on the thread.
        /// </summary>
        [Fact]
        public void WritesDoNotJoinAnAmbientTransaction()
        {
            string guid = Guid.NewGuid().ToString();
            // The scope is disposed without Complete, which rolls back any enlisted work. Finding
            // the row afterwards, through the separate DB path, shows the insert was not enlisted.
            using (new TransactionScope())
                Singleton<DatabaseManager>.Instance.ExecuteNonQuery("INSERT INTO \"RecipeRunHistory\" (\"RecipeRunGuid\") VALUES (@p0)", guid);
            Assert.Equal(1, DB.ExecuteDataset("SELECT 1 FROM \"RecipeRunHistory\" WHERE \"RecipeRunGuid\" = @p0", guid).Tables[0].Rows.Count);
        }

        [Fact]
        public void EveryEventIsDefinedStoredAndFiredAndOnlyLoggedWarningsAndAlarmsAreKeptUntilCleared()
        {
            var events = Singleton<EventManager>.Instance;
            events.Initialize(PathManager.GetCfgDir() + "EventDefine.xml", true, false, false, PathManager.GetCfgDir() + "RtEventDefine.xml");
            // A fresh tag without hyphens marks every event of this run, so the handlers, the
            // alarm list and EventData can be filtered to this run only.
            string tag = Guid.NewGuid().ToString("N");
            var fired = new List<EventItem>();
            var alarms = new List<EventItem>();
            // The handlers add under a lock, so the lists can be filled from whichever thread
            // raises the events.
            Action<EventItem> onFire = e => { lock (fired) fired.Add(e); };
            Action<EventItem> onAlarm = e => { lock (alarms) alarms.Add(e); };
            events.FireEvent += onFire;
            events.OnAlarmEvent += onAlarm;
            try
            {
                foreach (EventEnum id in Enum.GetValues(typeof(EventEnum)))
                    EV.PostMessage("PM", id, tag, "b", "c", "d");
                EV.PostMessage("System", Triton160EventEnum.AlarmHappened, tag);
                EV.PostPopDialogMessage(EventLevel.Alarm, tag, "dialog");
            }
            finally
            {
                // The handlers are removed in finally, so a failing post does not leave them
                // attached to the singleton for later tests.
                events.FireEvent -= onFire;
                events.OnAlarmEvent -= onAlarm;
            }

            // One event for each EventEnum value, plus the System AlarmHappened post and the
            // pop-up dialog. For example, 40 enum values give 42 events fired and 42 rows stored.
            int count = Enum.GetValues(typeof(EventEnum)).Length + 2;
            Assert.Equal(count, fired.Count(e => e.Description.Contains(tag)));
            var mine = alarms.Where(e => e.Description.Contains(tag)).ToList();
            Assert.Contains(mine, e => e.EventEnum == "DefaultAlarm" && e.Level == EventLevel.Alarm);
            // Only Log-type warnings and alarms reach the alarm handler, and the same items, in
            // the same order, are held by GetAlarmEvent until ClearAlarmEvent.
            Assert.All(mine, e => Assert.True(e.Type == EventType.Log && (e.Level == EventLevel.Warning || e.Level == EventLevel.Alarm)));
            Assert.Equal(mine, EV.GetAlarmEvent().Where(e => e.Description.Contains(tag)));
            EV.ClearAlarmEvent();
            Assert.DoesNotContain(EV.GetAlarmEvent(), e => e.Description.Contains(tag));
            // When another test has already started the IO simulator stack, the DefaultAlarm
            // posted under PM sends PM to Error. The test waits for that and returns PM to Idle so
            // later tests start from Idle.
            if (IoSimulatorTests.Io.IsValueCreated)
            {
                IoSimulatorTests.Until(() => PmTests.State == PMState.Error);
                PmTests.ToIdle();
            }

            var stored = DB.ExecuteDataset("SELECT * FROM \"EventData\" WHERE \"Description\" LIKE @p0", "%" + tag + "%").Tables[0].Rows.Cast<DataRow>().ToList();
            Assert.Equal(count, stored.Count);
            var alarm = stored.Single(e => e["EventEnum"] as string == "DefaultAlarm");
            // The stored row holds the enum value as Id, the level and type as text, and the
            // source it was posted under.
            Assert.Equal(new object[] { (int)EventEnum.DefaultAlarm, "Alarm", "Log", "PM" }, new object[] { alarm["Id"], alarm["Level"], alarm["Type"], alarm["Source"] });
            Assert.Equal(1000, stored.Single(e => e["Source"] as string == "System")["Id"]);
        }
    }
}
