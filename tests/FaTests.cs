using System;
using System.Linq;
using System.Reflection;
using Torrozo.Core.RT.DataCenter;
using Torrozo.Core.RT.RecipeCenter;
using Torrozo.Core.RT.SCCore;
using Torrozo.Core.Util;
using Torrozo.RT.FactoryAutomation;
using Torrozo.Triton160.Common;
using Xunit;

namespace Triton160.Tests
{
    /// <summary>
    /// FaManager as RtApplication starts it, with the factory host stand-in, on the running stack.
    /// </summary>
    [Collection("IO")]
    public class FaTests
    {
        [Fact]
        public void TheHostSeesTheStatesAndTheLotEventsAndItsCommandsReachPm()
        {
            IoSimulatorTests.Io.Value.ToString();
            PmTests.ToIdle();
            string name = "FaTest" + Guid.NewGuid().ToString("N").Substring(0, 8), lot = "LOT-" + name, reason;
            var store = Singleton<RecipeFileManager>.Instance;
            // A base pressure of 1 Pa keeps the run pumping in PreProcess.
            Assert.True(store.SaveRecipe("Triton160", name, "<TableRecipeData BasePressure=\"1\" PumpDownLimit=\"20\" PurgeActive=\"false\">"
                + "<Step Name=\"a\" Time=\"00:00:01\" Loop=\"\" EndBy=\"EndByStepTime\" Rf.SetPower=\"0\" /></TableRecipeData>"));
            var fa = Singleton<FaManager>.Instance;
            SC.SetItemValue("System_EnableFa", true);
            try
            {
                fa.Initialize();
                var host = (FaHostStandIn)typeof(FaManager).GetField("_host", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(fa);
                Assert.Equal("OnlineLocal", DATA.Poll("System.ControlStatus"));
                Assert.Equal("EnabledCommunicating", DATA.Poll("System.CommunicationStatus"));

                Assert.False(fa.Pause(out reason));
                Assert.NotEmpty(reason);
                Assert.True(fa.RunRecipe(lot, name, out reason));
                IoSimulatorTests.Until(() => PmTests.State == PMState.PreProcess);
                IoSimulatorTests.Until(() => host.Reports.Any(r => r.Key == "LotStart" && r.Value["LotId"] == lot && r.Value["RecipeId"] == name));
                Assert.True(fa.Abort(out reason));
                IoSimulatorTests.Until(() => PmTests.State == PMState.Idle);
            }
            finally
            {
                fa.Terminate();
                SC.SetItemValue("System_EnableFa", false);
                store.DeleteRecipe("Triton160", name);
            }
        }
    }
}
