using System.Collections.Generic;
using System.Linq;
using Torrozo.Core.RT.Log;

namespace Torrozo.Core.RT.Device
{
    /// <summary>
    /// The devices by name and the device operations by "Device.Operation" name. DeviceManagerBase
    /// adds the devices; each device registers its own operations.
    /// </summary>
    public static class DEVICE
    {
        private static readonly object _lock = new object();
        private static readonly Dictionary<string, object> _devices = new Dictionary<string, object>();
        private static readonly Dictionary<string, DeviceOperation> _operations = new Dictionary<string, DeviceOperation>();

        /// <summary>
        /// null for an unknown name or a device of another type.
        /// </summary>
        public static T GetDevice<T>(string name) where T : class
        {
            object device;
            lock (_lock)
            {
                _devices.TryGetValue(name, out device);
            }
            return device as T;
        }

        /// <summary>
        /// Every device of type T.
        /// </summary>
        public static List<T> GetDevice<T>() where T : class
        {
            lock (_lock)
            {
                return _devices.Values.OfType<T>().ToList();
            }
        }

        /// <summary>
        /// A later handler for the same name replaces the earlier one.
        /// </summary>
        public static void Register(string operation, DeviceOperation handler)
        {
            lock (_lock)
            {
                _operations[operation] = handler;
            }
        }

        public static bool CanDo(string operation)
        {
            lock (_lock)
            {
                return _operations.ContainsKey(operation);
            }
        }

        /// <summary>
        /// Runs the operation with args; false when it is unknown or refused, which is logged with
        /// the reason. isOperator is true for a command of the operator, false for a recipe command.
        /// </summary>
        public static bool Do(string operation, int time, bool isOperator, params object[] args)
        {
            DeviceOperation handler;
            lock (_lock)
            {
                _operations.TryGetValue(operation, out handler);
            }
            if (handler == null)
            {
                LOG.Error("No device operation " + operation);
                return false;
            }

            string reason;
            bool? result = handler(out reason, time, args);
            if (result == false)
                LOG.Write(string.Format("Device operation {0} ({1}) refused: {2}", operation, isOperator ? "operator" : "recipe", reason));
            return result != false;
        }

        internal static void Add(string name, object device)
        {
            lock (_lock)
            {
                _devices[name] = device;
            }
        }
    }
}
