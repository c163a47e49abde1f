using System;
using Torrozo.Core.RT.DataCenter;
using Torrozo.Core.RT.Event;
using Torrozo.Core.RT.IOCore;
using Torrozo.Core.Util;

namespace Torrozo.Core.RT.Device
{
    /// <summary>
    /// Name, display name and schematic id of a device, and what the devices share: the IO layer,
    /// their data keys ("Device.System.&lt;Name&gt;" for the device's data object,
    /// "System.&lt;IoClass&gt;.&lt;Name&gt;.&lt;Property&gt;" for its values), their operations
    /// ("&lt;Name&gt;.&lt;Operation&gt;") and their alarm events (source Module).
    /// </summary>
    public class BaseDevice
    {
        public BaseDevice(string module, string name, string display, string deviceID)
        {
            Module = module;
            Name = name;
            Display = display;
            DeviceID = deviceID;
        }

        public string Module { get; private set; }

        public string Name { get; private set; }

        public string Display { get; private set; }

        public string DeviceID { get; private set; }

        protected static IOGroupManager IO
        {
            get { return Singleton<IOGroupManager>.Instance; }
        }

        protected void SubscribeData(Func<object> getter)
        {
            DATA.Subscribe(string.Format("Device.System.{0}", Name), getter, SubscriptionAttribute.FLAG.PubOnChange);
        }

        protected void SubscribeValue(string property, Func<object> getter)
        {
            DATA.Subscribe(string.Format("System.{0}.{1}.{2}", GetType().Name, Name, property), getter);
        }

        protected void RegisterOperation(string operation, DeviceOperation handler)
        {
            DEVICE.Register(string.Format("{0}.{1}", Name, operation), handler);
        }

        /// <summary>
        /// An Alarm event: the PM goes to Error and the tower shows red.
        /// </summary>
        protected void PostAlarm(string message)
        {
            EV.PostMessage(Module, EventEnum.DefaultAlarm, string.Format("{0}: {1}", Name, message));
        }
    }
}
