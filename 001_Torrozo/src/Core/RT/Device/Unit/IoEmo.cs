using System.Xml;
using Torrozo.Core.Common.DeviceData;
using Torrozo.Core.Util;

namespace Torrozo.Core.RT.Device.Unit
{
    /// <summary>
    /// The emergency-off circuit: DI diStopButton is 1 while the stop button is pressed, DI
    /// diMainContactor 1 while the main contactor is on. Pressing the button, or the contactor
    /// going off once it has been on, posts an alarm; after a reset a lasting fault posts again.
    /// </summary>
    public class IoEmo : BaseDevice, IDevice
    {
        private readonly string _diStopButton;
        private readonly string _diMainContactor;
        private readonly R_TRIG _pressed = new R_TRIG();
        private readonly R_TRIG _contactorOff = new R_TRIG();
        private bool _contactorWasOn;

        public IoEmo(string module, XmlElement node)
            : base(module, node.GetAttribute("id"), node.GetAttribute("display"), node.GetAttribute("schematicId"))
        {
            _diStopButton = node.GetAttribute("diStopButton");
            _diMainContactor = node.GetAttribute("diMainContactor");
        }

        public bool Initialize()
        {
            SubscribeData(() => new AITEmoData { DeviceName = Name, MainContactorSignal = IO.GetDI(_diMainContactor), StopButtonSignal = !IO.GetDI(_diStopButton) });
            return true;
        }

        public void Terminate()
        {
        }

        public void Monitor()
        {
            _pressed.CLK = IO.GetDI(_diStopButton);
            if (_pressed.Q)
                PostAlarm("emergency off button was pressed");
            bool contactorOn = IO.GetDI(_diMainContactor);
            _contactorWasOn |= contactorOn;
            _contactorOff.CLK = _contactorWasOn && !contactorOn;
            if (_contactorOff.Q)
                PostAlarm("main contactor is off");
        }

        public void Reset()
        {
            _pressed.RST = true;
            _contactorOff.RST = true;
        }
    }
}
