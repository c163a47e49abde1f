using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using Torrozo.Core.RT.Event;
using Torrozo.Core.RT.Log;
using Torrozo.Core.Util;

namespace Torrozo.Core.WCF
{
    /// <summary>
    /// Sends every event of EventManager to the registered clients, on the thread that posts it.
    /// A client whose callback throws (it is gone) is dropped.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class EventService : IEventService
    {
        private readonly object _lock = new object();
        private readonly Dictionary<Guid, IEventServiceCallback> _clients = new Dictionary<Guid, IEventServiceCallback>();

        public EventService()
        {
            Singleton<EventManager>.Instance.FireEvent += Send;
        }

        /// <summary>
        /// The UI calls this every second: the latest channel of clientId replaces the one before.
        /// </summary>
        public bool Register(Guid clientId)
        {
            IEventServiceCallback callback = OperationContext.Current.GetCallbackChannel<IEventServiceCallback>();
            lock (_lock)
            {
                _clients[clientId] = callback;
            }
            return true;
        }

        public void UnRegister(Guid clientId)
        {
            lock (_lock)
            {
                _clients.Remove(clientId);
            }
        }

        /// <summary>
        /// Stops sending; the host is closed by WcfServiceManager.
        /// </summary>
        internal void Stop()
        {
            Singleton<EventManager>.Instance.FireEvent -= Send;
            lock (_lock)
            {
                _clients.Clear();
            }
        }

        private void Send(EventItem item)
        {
            KeyValuePair<Guid, IEventServiceCallback>[] clients;
            lock (_lock)
            {
                clients = _clients.ToArray();
            }
            foreach (var client in clients)
            {
                try
                {
                    client.Value.SendEvent(item);
                }
                catch (Exception ex)
                {
                    LOG.Write("Event client " + client.Key + " dropped: " + ex.Message);
                    lock (_lock)
                    {
                        IEventServiceCallback current;
                        if (_clients.TryGetValue(client.Key, out current) && current == client.Value)
                            _clients.Remove(client.Key);
                    }
                }
            }
        }
    }
}
