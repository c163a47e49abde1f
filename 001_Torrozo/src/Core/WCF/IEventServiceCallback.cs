/*
 * EventService pushes each event to a client through this one-way callback.
 */
using System.ServiceModel;
using Torrozo.Core.RT.Event;

namespace Torrozo.Core.WCF
{
    public interface IEventServiceCallback
    {
        [OperationContract(IsOneWay = true)]
        void SendEvent(EventItem item);
    }
}
