/*
 * Exposes one analog input as a pressure reading, published both as a data record carrying the
 * configured unit and as the value Value; it has no monitoring, reset or shutdown work.
 */
using System.Xml;
using Torrozo.Core.Common.DeviceData;

namespace Torrozo.Core.RT.Device.Unit
{
    /// <summary>
    /// A pressure gauge on AI ai, in unit (mTorr for the chamber).
    /// </summary>
    public class IoPressureMeter : BaseDevice, IDevice
    {
        private readonly string _ai;
        private readonly string _unit;

        public IoPressureMeter(string module, XmlElement node)
            : base(module, node.GetAttribute("id"), node.GetAttribute("display"), node.GetAttribute("schematicId"))
        {
            _ai = node.GetAttribute("ai");
            _unit = node.GetAttribute("unit");
        }

        public double Value
        {
            get { return IO.GetAI(_ai); }
        }

        public bool Initialize()
        {
            // The unit is taken as given from the element's unit attribute, and no conversion is
            // applied to the reading.
            SubscribeData(() => new AITPressureMeterData { DeviceName = Name, FeedBack = Value, Unit = _unit });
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
