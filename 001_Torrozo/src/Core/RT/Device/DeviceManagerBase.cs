using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Torrozo.Core.RT.Log;

namespace Torrozo.Core.RT.Device
{
    /// <summary>
    /// Creates the devices of a device model file and keeps them by name. Each element of the file
    /// names a unit class of Torrozo.Core.RT.Device.Unit and is given to that class's constructor
    /// (module, element); its attribute id is the device name.
    /// </summary>
    public class DeviceManagerBase
    {
        private readonly object _lock = new object();
        private readonly Dictionary<string, IDevice> _devices = new Dictionary<string, IDevice>();

        /// <summary>
        /// Creates the devices of the file, initializes them, and then calls Initialize(), where
        /// the derived manager binds its own names, so the devices are usable on return.
        /// </summary>
        public bool Initialize(string deviceModelFile, string module)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(deviceModelFile);
            List<IDevice> created = new List<IDevice>();
            foreach (XmlElement node in doc.DocumentElement.ChildNodes.OfType<XmlElement>())
            {
                Type type = typeof(DeviceManagerBase).Assembly.GetType("Torrozo.Core.RT.Device.Unit." + node.Name);
                if (type == null)
                {
                    LOG.Error(string.Format("{0}: no device class {1}", deviceModelFile, node.Name));
                    continue;
                }
                IDevice device = (IDevice)Activator.CreateInstance(type, module, node);
                Add(node.GetAttribute("id"), device);
                created.Add(device);
            }

            foreach (IDevice device in created)
            {
                if (!device.Initialize())
                    LOG.Error(string.Format("Device {0} failed to initialize", ((BaseDevice)device).Name));
            }
            return Initialize();
        }

        public virtual bool Initialize()
        {
            return true;
        }

        public void Terminate()
        {
            foreach (IDevice device in Devices())
                device.Terminate();
        }

        /// <summary>
        /// null for an unknown name.
        /// </summary>
        public object GetDevice(string name)
        {
            IDevice device;
            lock (_lock)
            {
                _devices.TryGetValue(name, out device);
            }
            return device;
        }

        public T GetDevice<T>(string name) where T : class
        {
            return GetDevice(name) as T;
        }

        /// <summary>
        /// Adds a device created in code (of class type) under name and initializes it.
        /// </summary>
        public void AddCustomDevice(IDevice device, string name, Type type)
        {
            LOG.Write(string.Format("Device {0} ({1}) added", name, type.Name));
            Add(name, device);
            device.Initialize();
        }

        internal void Monitor()
        {
            foreach (IDevice device in Devices())
                device.Monitor();
        }

        internal void Reset()
        {
            foreach (IDevice device in Devices())
                device.Reset();
        }

        private void Add(string name, IDevice device)
        {
            lock (_lock)
            {
                _devices[name] = device;
            }
            DEVICE.Add(name, device);
        }

        private List<IDevice> Devices()
        {
            lock (_lock)
            {
                return _devices.Values.ToList();
            }
        }
    }
}
