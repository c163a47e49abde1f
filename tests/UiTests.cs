/*
 * Runs the operator UI's service clients against RT's hosted services. The fixture routes the UI's
 * events into a blocking queue that tests wait on, and it connects the client once for the whole
 * class. Tests cover operation forwarding and its refusal before registration, RT events reaching
 * the UI, login and logout state, and the arguments the overview screen sends. The overview test
 * swaps in recording handlers and restores RT's handlers in finally.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Torrozo.Core.Account;
using Torrozo.Core.RT.Event;
using Torrozo.Core.RT.OperationCenter;
using Torrozo.Core.Util;
using Torrozo.RT;
using Torrozo.Triton160.UI;
using Torrozo.Triton160.UI.Properties;
using Torrozo.Triton160.UI.Wcf;
using Triton160.UI.ViewModel;
using Xunit;

namespace Triton160.Tests
{
    /// <summary>
    /// The operator UI's service clients against RT's services of WcfTests.Host. WPF does not run
    /// under Mono, so the fixture does the non-WPF part of Triton160UiSystem.Initialize: the UI
    /// event queue (set into its private field) and WcfClient.Initialize.
    /// </summary>
    [Collection("IO")]
    public partial class UiTests : IClassFixture<UiTests.Ui>
    {
        public class Ui : IDisposable
        {
            /// <summary>
            /// Events in arrival order; Got consumes them, so an event passed over by one call is
            /// not seen again.
            /// </summary>
            private readonly BlockingCollection<EventItem> _events = new BlockingCollection<EventItem>();

            public Ui()
            {
                var ev = new UiEvent();
                // Sets the private event field directly, since the WPF start-up that would create
                // it is not run.
                typeof(Triton160UiSystem).GetField("_event", BindingFlags.NonPublic | BindingFlags.Instance)
                    .SetValue(Singleton<Triton160UiSystem>.Instance, ev);
                ev.OnEvent += _events.Add;
                ev.Start();
                Singleton<WcfClient>.Instance.Initialize();
            }

            /// <summary>
            /// Waits for an event with this description, dropping the others before it.
            /// </summary>
            public bool Got(string description)
            {
                EventItem item;
                // Each TryTake waits at most 5000 ms, so Got gives false only after five seconds
                // with no new event.
                while (_events.TryTake(out item, 5000))
                    if (item.Description == description)
                        return true;
                return false;
            }

            public void Dispose()
            {
                Singleton<WcfClient>.Instance.Terminate();
                // Stops the event pump started in the constructor, reached through the system
                // singleton that holds it.
                Singleton<Triton160UiSystem>.Instance.EV.Stop();
            }
        }

        private readonly Ui _ui;

        public UiTests(Ui ui)
        {
            _ui = ui;
        }

        [Fact]
        public void OperationsWaitForTheEventRegistrationAndRtEventsReachTheUi()
        {
            object[] got = null;
            OP.Subscribe("UiTestOperation", (cmd, args) => { got = args; return true; });
            // Waits for the connection event raised after the fixture's Initialize.
            Assert.True(_ui.Got(Resources.WcfClient_Register_Connected_with_rt));

            // A new client has not connected, so the operation is refused. The UI gets the refusal
            // text with each argument followed by a comma, and the handler never runs.
            new WcfClient().InvokeService_DoOperation("UiTestOperation", 5, "abc");
            Assert.True(_ui.Got("未连接控制系统，无法操作UiTestOperation(5,abc,)"));
            Assert.Null(got);

            // The connected singleton forwards the arguments unchanged.
            Singleton<WcfClient>.Instance.InvokeService_DoOperation("UiTestOperation", 5, "abc");
            Assert.Equal(new object[] { 5, "abc" }, got);
            Singleton<WcfClient>.Instance.InvokeService_DoOperation("UiTestOperation");
            // A call with no arguments arrives as an empty array, not null.
            Assert.Empty(got);

            string tag = Guid.NewGuid().ToString();
            // A random tag makes the posted event unique, so Got matches only this post.
            EV.PostPopDialogMessage(EventLevel.Info, tag, "");
            Assert.True(_ui.Got(tag));
        }

        [Fact]
        public void LoginKeepsTheAccountForTheSessionAndLogoffEndsIt()
        {
            var account = Singleton<WcfClient>.Instance.Account;
            var vm = new LoginViewModel();
            vm.SetLoginResult(account.Login("admin", "wrong"));
            // A failed login leaves the view model with no account.
            Assert.Null(vm.AccountInfo);
            // Terminate after a cancelled login stops a pump that never started.
            new UiEvent().Stop();
            LoginResult ok = account.Login("admin", "admin");
            vm.SetLoginResult(ok);
            // A successful login stores the account in the session under "CurrentUser".
            Assert.Equal("admin", ((Account)Globals.Session["CurrentUser"]).AccountId);
            LoginResult info = account.GetAccountInfo("admin");
            Assert.NotNull(ok.SessionId);
            Assert.Equal(new[] { "Administrator", ok.SessionId }, new[] { info.AccountInfo.Role, info.SessionId });
            account.Logout("admin");
            info = account.GetAccountInfo("admin");
            // Logout clears the session id but keeps the role.
            Assert.Equal(new[] { "Administrator", null }, new[] { info.AccountInfo.Role, info.SessionId });
        }

        [Fact]
        public void OverviewSendsGasFlowSetPointsAsDoublesAndRfPowerAfterThePowerWithItsOnTime()
        {
            // RT's GasFlowRoutine casts each argument to double and RfPowerRoutine reads the on
            // time from args[0]; the power goes first through Rf's device command. RTEntity's
            // handlers are given back.
            var sent = new List<Tuple<string, object[]>>();
            string[] ops = { "GasFlow", "DeviceCmd", "RfPower" };
            foreach (string op in ops)
                OP.Subscribe(op, (cmd, args) => { sent.Add(Tuple.Create(cmd, args)); return true; });
            try
            {
                // Setpoints 2, 4 and 5 are left unset and are sent as 0.0, giving five doubles in
                // MFC order.
                var vm = new OverviewViewModel { MfcSetPoint1 = "10", MfcSetPoint3 = "2.5", RfPowerSetPoint = "150", RfOnTimeSetPoint = "20" };
                vm.Rf.ScalePower = 300;
                vm.GasFlowCommand.Execute(null);
                vm.RfPowerCommand.Execute(null);
            }
            finally
            {
                // In finally, RT's handlers are restored even if a command throws.
                foreach (string op in ops)
                    OP.Subscribe(op, Singleton<RTEntity>.Instance.Invoke);
            }

            Assert.Equal(new[] { "GasFlow", "DeviceCmd", "RfPower" }, sent.Select(s => s.Item1));
            Assert.Equal(new object[] { 10.0, 0.0, 2.5, 0.0, 0.0 }, sent[0].Item2);
            // The power goes out as a string through Rf's device command, before the RfPower
            // operation.
            Assert.Equal(new object[] { "Rf", "Power", "150" }, sent[1].Item2);
            Assert.Equal(new object[] { 20.0 }, sent[2].Item2);
        }
    }
}
