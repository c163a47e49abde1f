/*
 * Publishes the booster pump's running input as the value IsRunning and checks its alarm input on
 * each monitor cycle, posting an alarm when that input turns on; both DI names come from the
 * device element's attributes.
 */
using System.Xml;
using Torrozo.Core.Util;

namespace Torrozo.Core.RT.Device.Unit
{
    /// <summary>
    /// The booster pump: DI diRunning; DI diAlarm rising posts an alarm.
    /// </summary>
    public class IoBoostPump : BaseDevice, IDevice
    {
        private readonly string _diRunning;
        private readonly string _diAlarm;
        /// <summary>
        /// An edge trigger on the alarm input, so an input that stays on posts once rather than on
        /// every cycle.
        /// </summary>
        private readonly R_TRIG _alarm = new R_TRIG();

        public IoBoostPump(string module, XmlElement node)
            : base(module, node.GetAttribute("id"), node.GetAttribute("display"), node.GetAttribute("schematicId"))
        {
            _diRunning = node.GetAttribute("diRunning");
            _diAlarm = node.GetAttribute("diAlarm");
        }

        public bool Initialize()
        {
            SubscribeValue("IsRunning", () => IO.GetDI(_diRunning));
            return true;
        }

        public void Terminate()
        {
        }

        public void Monitor()
        {
            _alarm.CLK = IO.GetDI(_diAlarm);
            if (_alarm.Q)
                PostAlarm("booster pump alarm");
        }

        public void Reset()
        {
            _alarm.RST = true;
        }
    }
}
