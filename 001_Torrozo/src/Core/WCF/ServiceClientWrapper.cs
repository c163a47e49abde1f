using System;
using System.ServiceModel;
using Torrozo.Core.RT.Log;

namespace Torrozo.Core.WCF
{
    /// <summary>
    /// The base of the UI's service clients: a channel to the service through the named client
    /// endpoint of App.config. A call that fails (e.g. RT is not up) is logged and leaves the
    /// caller's result unset; the channel is then dropped and the next call makes a new one.
    /// </summary>
    public class ServiceClientWrapper<T> where T : class
    {
        private readonly object _lock = new object();
        private readonly string _endpointConfigurationName;
        private readonly string _serviceName;
        private readonly InstanceContext _callback;
        private ChannelFactory<T> _factory;
        private T _channel;

        public ServiceClientWrapper(string endpointConfigurationName, string serviceName)
        {
            _endpointConfigurationName = endpointConfigurationName;
            _serviceName = serviceName;
        }

        /// <summary>
        /// A duplex client: the service calls back into callbackInstance.
        /// </summary>
        protected ServiceClientWrapper(string endpointConfigurationName, string serviceName, object callbackInstance)
            : this(endpointConfigurationName, serviceName)
        {
            _callback = new InstanceContext(callbackInstance);
        }

        protected void Invoke(Action<T> action)
        {
            T channel = null;
            try
            {
                channel = GetChannel();
                action(channel);
            }
            catch (Exception ex)
            {
                LOG.Error(string.Format("WCF call to {0} failed: {1}", _serviceName, ex.Message));
                Drop(channel);
            }
        }

        private T GetChannel()
        {
            lock (_lock)
            {
                if (_channel != null && ((ICommunicationObject)_channel).State == CommunicationState.Faulted)
                    Drop(_channel);
                if (_channel == null)
                {
                    _factory = _callback == null
                        ? new ChannelFactory<T>(_endpointConfigurationName)
                        : new DuplexChannelFactory<T>(_callback, _endpointConfigurationName);
                    KnownTypesSerializerBehavior.Apply(_factory.Endpoint);
                    _channel = _factory.CreateChannel();
                }
                return _channel;
            }
        }

        /// <summary>
        /// The factory goes with the channel (Mono disposes it when the channel is aborted). Both
        /// are aborted rather than closed: closing a duplex channel hangs under Mono.
        /// </summary>
        private void Drop(T channel)
        {
            ChannelFactory<T> factory;
            lock (_lock)
            {
                if (channel == null || channel != _channel)
                    return;
                factory = _factory;
                _channel = null;
                _factory = null;
            }
            ((ICommunicationObject)channel).Abort();
            factory.Abort();
        }
    }
}
