/*
 * Exposes one digital input as a read-only device value, read from IO on each access and published
 * under the name Value once Initialize subscribes it.
 */
using System.Xml;

namespace Torrozo.Core.RT.Device.Unit
{
    /// <summary>
    /// A switch on DI di; Value true = closed (OK).
    /// </summary>
    public class IoSensor : BaseDevice, IDevice
    {
        private readonly string _di;

        public IoSensor(string module, XmlElement node)
            : base(module, node.GetAttribute("id"), node.GetAttribute("display"), node.GetAttribute("schematicId"))
        {
            _di = node.GetAttribute("di");
        }

        public bool Value
        {
            // Nothing is cached: each read goes to IO with the input name taken from the di
            // attribute.
            get { return IO.GetDI(_di); }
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
