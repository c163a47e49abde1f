using System;
using System.ServiceModel;
using Torrozo.Core.RT.Event;
using Torrozo.Core.WCF;

namespace Torrozo.Triton160.UI.WCF
{
    /// <summary>
    /// Receives the controller's events on a WCF thread (not the UI's) and hands each to the
    /// OnEvent subscribers of the EventServiceClient it was given to.
    /// </summary>
    [CallbackBehavior(UseSynchronizationContext = false)]
    public class EventServiceCallback : IEventServiceCallback
    {
        internal event Action<EventItem> OnEvent;

        public void SendEvent(EventItem item)
        {
            Action<EventItem> handler = OnEvent;
            if (handler != null)
                handler(item);
        }
    }
}
