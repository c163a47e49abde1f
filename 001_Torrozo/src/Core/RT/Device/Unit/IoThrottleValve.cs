/*
 * Maps the throttle valve's analog channels: mode and the two set points are read back from analog
 * outputs, position and pressure from analog inputs, and Initialize publishes four of them as live
 * values. There is no monitoring or reset logic.
 */
using System.Xml;

namespace Torrozo.Core.RT.Device.Unit
{
    /// <summary>
    /// The throttle valve: mode on AO aoMode (PressureCtrlMode), set points on AO aoPressureSetPoint
    /// and aoPositionSetPoint, position and pressure on AI aiPosition and aiPressure.
    /// </summary>
    public class IoThrottleValve : BaseDevice, IDevice
    {
        private readonly string _aoMode;
        private readonly string _aoPressureSetPoint;
        private readonly string _aoPositionSetPoint;
        private readonly string _aiPosition;
        private readonly string _aiPressure;

        public IoThrottleValve(string module, XmlElement node)
            : base(module, node.GetAttribute("id"), node.GetAttribute("display"), node.GetAttribute("schematicId"))
        {
            _aoMode = node.GetAttribute("aoMode");
            _aoPressureSetPoint = node.GetAttribute("aoPressureSetPoint");
            _aoPositionSetPoint = node.GetAttribute("aoPositionSetPoint");
            _aiPosition = node.GetAttribute("aiPosition");
            _aiPressure = node.GetAttribute("aiPressure");
        }

        public PressureCtrlMode PressureMode
        {
            // The mode output holds a number; casting through int truncates it, so 1.0 reads as
            // Pressure and 0.0 as Position, while any other value yields an unnamed
            // PressureCtrlMode.
            get { return (PressureCtrlMode)(int)IO.GetAO(_aoMode); }
        }

        public double PressureSetpoint
        {
            get { return IO.GetAO(_aoPressureSetPoint); }
        }

        public bool Initialize()
        {
            // Each lambda reads its channel when the value is published, so the values follow the
            // hardware without a stored copy.
            SubscribeValue("TVPosition", () => IO.GetAI(_aiPosition));
            SubscribeValue("TVPositionSetPoint", () => IO.GetAO(_aoPositionSetPoint));
            SubscribeValue("TVPressure", () => IO.GetAI(_aiPressure));
            SubscribeValue("TVPressureSetPoint", () => PressureSetpoint);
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
