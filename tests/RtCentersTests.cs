using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Torrozo.Core.RT.ConfigCenter;
using Torrozo.Core.RT.DataCenter;
using Torrozo.Core.RT.OperationCenter;
using Torrozo.Core.RT.SCCore;
using Torrozo.Core.Util;
using Torrozo.Triton160.RT.Module;
using Xunit;

namespace Triton160.Tests
{
    public class RtCentersTests
    {
        [Fact]
        public void SettingsSetAsStringsAreReadTypedLiveAndSavedAndCoverTheUiKeys()
        {
            Assert.True(Singleton<SCManager>.Instance.Initialize());
            SCItem<int> matchMode = SC.GetSC<int>("System_MatchMode");
            SC.SetItemValue("System_MatchMode", "0");
            Assert.Equal(0, matchMode.Value);
            SC.SetItemValue("System_MatchMode", "1");
            Assert.Equal(1, matchMode.Value);
            Assert.IsType<int>(SC.GetItemValue("System_Language"));
            Assert.Throws<FormatException>(() => SC.SetItemValue("System_MatchMode", "x"));
            Assert.Throws<KeyNotFoundException>(() => SC.SetItemValue("NoSuchSetting", "1"));

            double time = DateTime.Now.Millisecond + 0.5;
            SC.SetItemValue("System_RfReflectPowerAlarmTime", time.ToString(CultureInfo.InvariantCulture));
            SC.SetItemValue("BarcodeConfig_EnableBarcode", "True");
            Assert.True(Singleton<SCManager>.Instance.Initialize());
            Assert.Equal(time, SC.GetValue<double>("System_RfReflectPowerAlarmTime"));

            var ui = new SCValue();
            ui.RetrieveAll();
            var polled = CONFIG.PollConfig(ui.GetKeys());
            Assert.DoesNotContain(null, polled.Values);
            ui.Update(polled);
            Assert.True(ui.BarcodeConfig.EnableBarcode);
        }

        [Fact]
        public void OperationsAndLiveValuesAreFoundByName()
        {
            object[] got = null;
            OP.Subscribe("TestOperation", (cmd, args) => { got = args; return cmd == "TestOperation"; });
            Assert.True(OP.DoOperation("TestOperation", "a", 1));
            Assert.Equal(new object[] { "a", 1 }, got);
            Assert.False(OP.DoOperation("NoSuchOperation"));

            int polls = 0;
            DATA.Subscribe("TestModule", "Count", () => ++polls);
            var values = DATA.PollData(new[] { "TestModule.Count", "TestModule.None" });
            Assert.Equal(1, values["TestModule.Count"]);
            Assert.Null(values["TestModule.None"]);
            Assert.Equal(2, DATA.Poll("TestModule", "Count"));
        }

        [Fact]
        public void LeakCheckResultsAreAddedListedAndDeletedThroughTheFile()
        {
            var results = Singleton<LeakCheckResultManager>.Instance;
            results.Initialize();
            int start = new Random().Next(1000000);
            var date = new DateTime(2001, 2, 3, 4, 5, 6, 789);
            results.AddLeakCheck(date, 10, start, 250, 0.0123456, "Succeed", "ChamberOnly");

            var reloaded = new LeakCheckResultManager();
            reloaded.Initialize();
            var item = reloaded.GetHistoryLeakCheck().Single(x => x.StartPressure == start);
            Assert.Equal(new object[] { date, 10, 250, 0.01235, "Succeed", "ChamberOnly" },
                new object[] { item.Date, item.LeakCheckTime, item.StopPressure, item.LeakRate, item.LeakCheckStatus, item.LeakCheckMode });

            results.Delete(item.Id);
            reloaded = new LeakCheckResultManager();
            reloaded.Initialize();
            Assert.DoesNotContain(reloaded.GetHistoryLeakCheck(), x => x.Id == item.Id);
        }
    }
}
