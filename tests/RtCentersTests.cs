/*
 * Checks the settings center together with the live operation and data lookups. Settings are set
 * as strings and read back typed, both through a held item and after the manager is initialized
 * again, which shows the values were saved. Every key known to the UI's settings model is then
 * polled, and none may come back null. Unknown operation and data names must be refused or read as
 * null.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Torrozo.Core.RT.ConfigCenter;
using Torrozo.Core.RT.DataCenter;
using Torrozo.Core.RT.OperationCenter;
using Torrozo.Core.RT.SCCore;
using Torrozo.Core.Util;
using Xunit;

namespace Triton160.Tests
{
    /// <summary>
    /// Classes in the "IO" collection are not run in parallel with each other by xUnit.
    /// </summary>
    [Collection("IO")]
    public class RtCentersTests
    {
        [Fact]
        public void SettingsSetAsStringsAreReadTypedLiveAndSavedAndCoverTheUiKeys()
        {
            Assert.True(Singleton<SCManager>.Instance.Initialize());
            SCItem<int> matchMode = SC.GetSC<int>("System_MatchMode");
            SC.SetItemValue("System_MatchMode", "0");
            // The held item reflects the new value at once, without being fetched again.
            Assert.Equal(0, matchMode.Value);
            SC.SetItemValue("System_MatchMode", "1");
            Assert.Equal(1, matchMode.Value);
            Assert.IsType<int>(SC.GetItemValue("System_Language"));
            Assert.Throws<FormatException>(() => SC.SetItemValue("System_MatchMode", "x"));
            Assert.Throws<KeyNotFoundException>(() => SC.SetItemValue("NoSuchSetting", "1"));

            // The half makes the value non-integral, so a saved value that dropped the fraction
            // would fail the check; invariant culture keeps the decimal point a dot.
            double time = DateTime.Now.Millisecond + 0.5;
            SC.SetItemValue("System_RfReflectPowerAlarmTime", time.ToString(CultureInfo.InvariantCulture));
            SC.SetItemValue("BarcodeConfig_EnableBarcode", "True");
            // Initializing again reloads the settings, so the read below comes from what was
            // saved.
            Assert.True(Singleton<SCManager>.Instance.Initialize());
            Assert.Equal(time, SC.GetValue<double>("System_RfReflectPowerAlarmTime"));

            var ui = new SCValue();
            ui.RetrieveAll();
            // Polls RT for every key the UI model holds; each must resolve to a value.
            var polled = CONFIG.PollConfig(ui.GetKeys());
            Assert.DoesNotContain(null, polled.Values);
            ui.Update(polled);
            // The "True" string set above arrives in the UI model as a bool.
            Assert.True(ui.BarcodeConfig.EnableBarcode);
        }

        [Fact]
        public void AnUnknownOperationIsRefusedAndAnUnknownLiveValueIsNull()
        {
            Assert.False(OP.DoOperation("NoSuchOperation"));
            Assert.Null(DATA.Poll("TestModule.None"));
        }
    }
}
