/*
 * Duplex client of the controller's event service: Register puts this client on the controller's
 * list under a client id, and from then on each controller event arrives through the callback and
 * is raised as OnEvent. A registration that cannot reach the controller returns false; the next
 * Register makes a new channel.
 */
using System;
using Torrozo.Core.RT.Event;
using Torrozo.Core.WCF;

namespace Torrozo.Triton160.UI.WCF
{
    public class EventServiceClient : ServiceClientWrapper<IEventService>
    {
        private readonly EventServiceCallback _callback;

        public EventServiceClient(EventServiceCallback callback)
            : base("Client_IEventService", "EventService", callback)
        {
            _callback = callback;
        }

        /// <summary>
        /// Raised on a WCF thread for each event of the controller.
        /// </summary>
        public event Action<EventItem> OnEvent
        {
            add { _callback.OnEvent += value; }
            remove { _callback.OnEvent -= value; }
        }

        public bool Register(Guid clientId)
        {
            bool result = false;
            Invoke(svc => { result = svc.Register(clientId); });
            return result;
        }

        public void UnRegister(Guid clientId)
        {
            Invoke(svc => { svc.UnRegister(clientId); });
        }
    }
}
