using System;
using System.ServiceModel;

namespace Torrozo.Core.WCF
{
    /// <summary>
    /// Every event of RT is sent to the registered clients through IEventServiceCallback.
    /// </summary>
    [ServiceContract(CallbackContract = typeof(IEventServiceCallback))]
    public interface IEventService
    {
        /// <summary>
        /// Registers (again) the calling channel under clientId; true once registered.
        /// </summary>
        [OperationContract]
        bool Register(Guid clientId);

        [OperationContract]
        void UnRegister(Guid clientId);
    }
}
