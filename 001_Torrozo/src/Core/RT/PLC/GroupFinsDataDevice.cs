/*
 * Presents a set of FINS data devices, keyed by a type string, as one IDataDevice. The map holds a
 * single "local" device built from the configured PLC address. Whole-group calls walk every entry.
 * Read and Write log an unknown key and return null or false. The per-type IsOpen, Open and Close
 * index the dictionary directly, so an unknown key throws KeyNotFoundException.
 */
using System.Collections.Generic;
using System.Linq;
using Torrozo.Core.RT.Log;
using Torrozo.Core.RT.SCCore;

namespace Torrozo.Core.RT.PLC
{
    public class GroupFinsDataDevice : IDataDevice
    {
        /// <summary>
        /// Built as a field initializer, so the System_PlcAddress setting is read once, when the
        /// group is constructed; later changes to that setting do not reach the device.
        /// </summary>
        Dictionary<string, FinsDataDevice> _devices = new Dictionary<string, FinsDataDevice>()
        {
            {"local",  new FinsDataDevice(SC.GetValue<string>("System_PlcAddress"), 20, 160,BlockType.WR, 0, 160, BlockType.WR, 2000, 150, BlockType.D,1000,150,BlockType.D)},
        };

        #region IDataDevice support all types
        public bool IsOpened
        {
            get
            {
                foreach (var dev in _devices)
                {
                    if (!dev.Value.IsOpened)
                        return false;
                }
                return true;
            }
        }
        public bool Open()
        {
            // Stops at the first device that fails and returns false, leaving later devices
            // unopened and earlier ones still open.
            foreach (var dev in _devices)
            {
                if (!dev.Value.Open())
                    return false;
            }
            return true;
        }
        public void Close()
        {
            foreach (var dev in _devices)
            {
                dev.Value.Close();
            }
        }
        public object Read<T>(string type)
        {
            if (!_devices.ContainsKey(type))
            {
                LOG.Error("read undefined PLC type " + type);
                return null;
            }
            return _devices[type].Read<T>();
        }

        public bool Write<T>(string type, T buffer)
        {
            if (!_devices.ContainsKey(type))
            {
                LOG.Error("write undefined PLC type " + type);
                return false;
            }
            return _devices[type].Write<T>(buffer);
        }

        public List<string> GetTypes()
        {
            return _devices.Keys.ToList();
        }

        public bool IsOpen(string type)
        {
            return _devices[type].IsOpen(type);
        }

        public bool Open(string type)
        {
            return _devices[type].Open(type);
        }

        public void Close(string type)
        {
            _devices[type].Close(type);
        }

        #endregion
    }

}
