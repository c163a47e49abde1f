/*
 * Wraps one digital output as a device value that reads the output's current state and writes it
 * through IO, published as Value after Initialize.
 */
using System.Xml;

namespace Torrozo.Core.RT.Device.Unit
{
    /// <summary>
    /// A light or the buzzer of the signal tower on DO do.
    /// </summary>
    public class IoSignalLight : BaseDevice, IDevice
    {
        private readonly string _do;

        public IoSignalLight(string module, XmlElement node)
            : base(module, node.GetAttribute("id"), node.GetAttribute("display"), node.GetAttribute("schematicId"))
        {
            _do = node.GetAttribute("do");
        }

        public bool Value
        {
            get { return IO.GetDO(_do); }
            set
            {
                string reason;
                // The result and reason from SetDO are dropped, so a caller of the setter cannot
                // tell whether the write took effect.
                IO.SetDO(_do, value, out reason);
            }
        }

        public bool Initialize()
        {
            SubscribeValue("Value", () => Value);
            return true;
        }

        public void Terminate()
        {
        }

        public void Monitor()
        {
        }

        public void Reset()
        {
        }
    }
}
