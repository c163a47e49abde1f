using System;
using System.IO;
using System.Net.Sockets;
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
        public void TheHostSeesTheStatesAndTheLotEventsAndItsCommandsReachPmOverTheCommandPort()
        {
            // Reading Value forces the Lazy stack start; ToString only turns the access into a
            // statement.
            IoSimulatorTests.Io.Value.ToString();
            PmTests.ToIdle();
            // Eight hex characters of a fresh Guid make the recipe name unique on each run. The
            // lot is built from it, so the log line awaited below can only come from this run.
            string name = "FaTest" + Guid.NewGuid().ToString("N").Substring(0, 8), lot = "LOT-" + name;
            var store = Singleton<RecipeFileManager>.Instance;
            // A base pressure of 1 Pa keeps the run pumping in PreProcess.
            Assert.True(store.SaveRecipe("Triton160", name, "<TableRecipeData BasePressure=\"1\" PumpDownLimit=\"20\" PurgeActive=\"false\">"
                + "<Step Name=\"a\" Time=\"00:00:01\" Loop=\"\" EndBy=\"EndByStepTime\" Rf.SetPower=\"0\" /></TableRecipeData>"));
            var fa = Singleton<FaManager>.Instance;
            // The setting is turned on before Initialize, and the finally block turns it off
            // again.
            SC.SetItemValue("System_EnableFa", true);
            try
            {
                fa.Initialize();
                Assert.Equal("OnlineLocal", DATA.Poll("System.ControlStatus"));
                Assert.Equal("EnabledCommunicating", DATA.Poll("System.CommunicationStatus"));

                // The host's commands, one line each, as a host sends them to the stand-in.
                using (var host = new TcpClient("127.0.0.1", FaHostStandIn.CommandPort))
                {
                    var reader = new StreamReader(host.GetStream());
                    var writer = new StreamWriter(host.GetStream()) { AutoFlush = true };
                    // send writes one line and then blocks until one reply line arrives. AutoFlush
                    // pushes each WriteLine to the socket first; without it ReadLine would wait
                    // for a reply to a command never sent.
                    Func<string, string> send = line => { writer.WriteLine(line); return reader.ReadLine(); };
                    // While control is OnlineLocal, Pause is not answered with OK.
                    Assert.NotEqual("OK", send("Pause"));
                    Assert.Equal("OK", send("Remote"));
                    Assert.Equal("OnlineRemote", DATA.Poll("System.ControlStatus"));
                    Assert.Equal("OK", send("RunRecipe " + lot + " " + name));
                    IoSimulatorTests.Until(() => PmTests.State == PMState.PreProcess);
                    // The log file is named after the current date in yyyyMMdd form, under Log in
                    // the base directory.
                    string log = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log", DateTime.Now.ToString("yyyyMMdd") + ".log");
                    IoSimulatorTests.Until(() => ReadLog(log).Contains("FA host event LotStart LotId=" + lot + ", RecipeId=" + name));
                    Assert.Equal("OK", send("Abort"));
                    IoSimulatorTests.Until(() => PmTests.State == PMState.Idle);
                }
            }
            finally
            {
                fa.Terminate();
                SC.SetItemValue("System_EnableFa", false);
                store.DeleteRecipe("Triton160", name);
            }
        }

        /// <summary>
        /// FileShare.ReadWrite lets the file open while the logger still has it open for writing.
        /// The whole file is read again on each poll.
        /// </summary>
        private static string ReadLog(string path)
        {
            using (var reader = new StreamReader(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                return reader.ReadToEnd();
        }
    }
}
