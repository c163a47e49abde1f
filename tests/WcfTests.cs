/*
 * Hosts RT's four services in-process through one shared Host fixture and calls them as a client
 * would, through ServiceClientWrapper. The tests check three things: query results that carry
 * lists and data contracts, event callbacks that reach registered clients only, and a client that
 * recovers after the host is terminated and started again. All tests share the SCManager and
 * WcfServiceManager singletons. The third test stops and restarts hosting, which relies on xUnit
 * running the tests of one collection one after another.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ServiceModel;
using Torrozo.Core.Account;
using Torrozo.Core.RT.DataCenter;
using Torrozo.Core.RT.Event;
using Torrozo.Core.RT.SCCore;
using Torrozo.Core.Util;
using Torrozo.Core.WCF;
using Torrozo.Triton160.Common.Interface;
using Torrozo.Triton160.RT.WCF;
using Xunit;

namespace Triton160.Tests
{
    /// <summary>
    /// The tests that use RT's services of WcfTests.Host (one host for them all) or the RT stack
    /// of IoSimulatorTests.Io, whose PM the services reach.
    /// </summary>
    [CollectionDefinition("IO")]
    public class WcfCollection : ICollectionFixture<WcfTests.Host>
    {
    }

    /// <summary>
    /// RT's services hosted by WcfServiceManager and called through ServiceClientWrapper, on the
    /// test ports of tests/App.config.
    /// </summary>
    [Collection("IO")]
    public class WcfTests
    {
        /// <summary>
        /// The restart test passes this same array again, so the same set of services comes back.
        /// </summary>
        private static readonly Type[] Services = { typeof(AccountService), typeof(InvokeService), typeof(QueryDataService), typeof(RecipeService) };

        public class Host : IDisposable
        {
            public Host()
            {
                // SCManager is initialized first because the tests compare GetConfig results with
                // SC.GetItemValue.
                Singleton<SCManager>.Instance.Initialize();
                Singleton<WcfServiceManager>.Instance.Initialize(Services);
            }

            public void Dispose()
            {
                // Hosting stops only once, after every test in the "IO" collection has run.
                Singleton<WcfServiceManager>.Instance.Terminate();
            }
        }

        private class Client<T> : ServiceClientWrapper<T> where T : class
        {
            public Client(string name) : base(name, name) { }
            public Client(string name, object callback) : base(name, name, callback) { }
            /// <summary>
            /// Call exposes the protected Invoke. The restart test shows that a call failing while
            /// RT is down leaves the lambda's variable unset instead of throwing into the test.
            /// </summary>
            public void Call(Action<T> call) { Invoke(call); }
        }

        /// <summary>
        /// Callbacks may come in on service threads, several at a time, while the test thread
        /// blocks in Receives. Without these settings they could wait on the opening thread's
        /// context.
        /// </summary>
        [CallbackBehavior(UseSynchronizationContext = false, ConcurrencyMode = ConcurrencyMode.Multiple)]
        private class Events : IEventServiceCallback
        {
            public readonly BlockingCollection<EventItem> Got = new BlockingCollection<EventItem>();
            public void SendEvent(EventItem item) { Got.Add(item); }

            /// <summary>
            /// Receives discards events in arrival order until one has the wanted Description. It
            /// gives up only when a wait of ms passes with nothing new, so unrelated events can
            /// stretch the total wait beyond ms.
            /// </summary>
            public bool Receives(string tag, int ms)
            {
                EventItem item;
                while (Got.TryTake(out item, ms))
                    if (item.Description == tag)
                        return true;
                return false;
            }
        }

        [Fact]
        public void QueriesCarryListsAndDataContractsInsideObjectResults()
        {
            // Each provider is read back under its owner and name joined by a dot, such as
            // "WcfTest.Recipes".
            DATA.Subscribe("WcfTest", "Recipes", () => new List<string> { "r1" });
            DATA.Subscribe("WcfTest", "Event", () => new EventItem { EventEnum = "E1" });
            DATA.Subscribe("WcfTest", "Alarm", () => new List<EventItem> { new EventItem { EventEnum = "A1" } });
            var client = new Client<IQueryDataService>("Client_IQueryDataService");
            Dictionary<string, object> data = null;
            object language = null, recipes = null, alarms = null;
            // PollData returns one dictionary keyed by the requested names, while GetData returns
            // a single value.
            client.Call(s => data = s.PollData(new[] { "WcfTest.Recipes", "WcfTest.Event", "WcfTest.Alarm" }));
            client.Call(s => alarms = s.GetData("WcfTest.Alarm"));
            client.Call(s => language = s.GetConfig("System_Language"));
            client.Call(s => recipes = s.GetData("WcfTest.Recipes"));

            // Inside the dictionary Mono turns the list into an array.
            Assert.Equal(new[] { "r1" }, (IEnumerable<string>)data["WcfTest.Recipes"]);
            // Fetched alone through GetData, the list keeps its List<string> type.
            Assert.Equal(new[] { "r1" }, Assert.IsType<List<string>>(recipes));
            Assert.Equal("E1", ((EventItem)data["WcfTest.Event"]).EventEnum);
            Assert.Equal("A1", Assert.Single((IEnumerable<EventItem>)data["WcfTest.Alarm"]).EventEnum);
            Assert.Equal("A1", Assert.Single(Assert.IsType<List<EventItem>>(alarms)).EventEnum);
            Assert.Equal(SC.GetItemValue("System_Language"), language);
        }

        [Fact]
        public void EventsReachRegisteredClientsOnlyAndADeadClientIsDropped()
        {
            var events = new Events();
            var client = new Client<IEventService>("Client_IEventService", events);
            // The dead client registers and then aborts its channel, leaving a registration whose
            // callback cannot be reached. Delivery to the live client must still work.
            var dead = new Client<IEventService>("Client_IEventService", new Events());
            Guid id = Guid.NewGuid();
            bool registered = false;
            client.Call(s => registered = s.Register(id));
            // Registering the same id a second time must not stop events from reaching this
            // client.
            client.Call(s => s.Register(id));
            dead.Call(s => { s.Register(Guid.NewGuid()); ((ICommunicationObject)s).Abort(); });

            // A host event with data values, as PM notifies LotStart.
            string tag = Guid.NewGuid().ToString();
            // A fresh Guid as the tag keeps events from other tests from matching in Receives.
            EV.Subscribe(new EventItem("Event", tag, tag));
            EV.Notify(tag, new SerializableDictionary<string, string> { { "LotId", "L1" } });
            Assert.True(registered);
            Assert.True(events.Receives(tag, 5000));

            client.Call(s => s.UnRegister(id));
            tag = Guid.NewGuid().ToString();
            // After UnRegister, this message with a new tag must not arrive within 300 ms.
            EV.PostPopDialogMessage(EventLevel.Info, tag, "");
            Assert.False(events.Receives(tag, 300));
        }

        [Fact]
        public void AFailedCallGivesNothingAndTheClientReconnectsOnceRtIsBack()
        {
            var client = new Client<IQueryDataService>("Client_IQueryDataService");
            object before = null, down = null, back = null;
            client.Call(s => before = s.GetConfig("System_Language"));
            // The client object outlives the restart. Its call while hosting is stopped leaves
            // down null, and the same object reads the value again afterwards.
            Singleton<WcfServiceManager>.Instance.Terminate();
            client.Call(s => down = s.GetConfig("System_Language"));
            Singleton<WcfServiceManager>.Instance.Initialize(Services);
            client.Call(s => back = s.GetConfig("System_Language"));

            Assert.NotNull(before);
            Assert.Null(down);
            Assert.Equal(before, back);
        }
    }
}
