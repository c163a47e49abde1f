/*
 * DeviceManager.Initialize binds every public static field of DeviceModel to a device by name. It
 * then adds the signal tower as a custom device and binds it again.
 */
using Torrozo.Core.RT.Device;

namespace Torrozo.Triton160.RT.Device
{
    public class DeviceEntity : DeviceEntityT<DeviceManager>
    {
        public DeviceEntity() : base() { }
    }

    public class DeviceManager : DeviceManagerBase
    {
        public override bool Initialize()
        {
            var fields = typeof(DeviceModel).GetFields();
            foreach (var f in fields)
            {
                // SetValue takes a null target because the fields are static, and the field name
                // is the device key.
                f.SetValue(null, GetDevice(f.Name));
            }

            AddCustomDevice(new IoSignalTower("System", "SignalTower", "SignalTower", "SignalTower"), "SignalTower", typeof(IoSignalTower));
            DeviceModel.SignalTower = GetDevice<IoSignalTower>("SignalTower");

            return true;
        }
    }
}
