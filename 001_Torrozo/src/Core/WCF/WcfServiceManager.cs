using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Description;
using Torrozo.Core.RT.Log;

namespace Torrozo.Core.WCF
{
    /// <summary>
    /// Hosts the WCF services of RT, each with the endpoints of its &lt;service&gt; in the
    /// program's App.config, and the event service that sends every event to the UI.
    /// </summary>
    public class WcfServiceManager
    {
        private readonly List<ServiceHost> _hosts = new List<ServiceHost>();
        private EventService _eventService;

        /// <summary>
        /// Opens a host for each of serviceTypes and for the event service; a service that fails
        /// to open throws.
        /// </summary>
        public void Initialize(Type[] serviceTypes)
        {
            foreach (Type type in serviceTypes)
                Open(new ServiceHost(type));

            _eventService = new EventService();
            Open(new ServiceHost(_eventService));
        }

        public void Terminate()
        {
            if (_eventService != null)
                _eventService.Stop();
            foreach (ServiceHost host in _hosts)
            {
                try
                {
                    host.Close(TimeSpan.FromSeconds(1));
                }
                catch (Exception ex)
                {
                    LOG.Write(ex);
                    host.Abort();
                }
            }
            _hosts.Clear();
        }

        private void Open(ServiceHost host)
        {
            foreach (ServiceEndpoint endpoint in host.Description.Endpoints)
                KnownTypesSerializerBehavior.Apply(endpoint);
            host.Open();
            _hosts.Add(host);
            foreach (ServiceEndpoint endpoint in host.Description.Endpoints)
                LOG.Write("WCF service listens at " + endpoint.Address);
        }
    }
}
