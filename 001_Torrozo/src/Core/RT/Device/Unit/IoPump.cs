/*
 * Maps the dry pump's status inputs to published values and posts an alarm when an error starts.
 * Errors (overload or over temperature) and warnings are each the OR of their inputs, read fresh
 * on every access. Only errors drive the alarm; warnings are only published, and Reset sets the
 * error trigger's RST flag.
 */
using System.Xml;
using Torrozo.Core.Util;

namespace Torrozo.Core.RT.Device.Unit
{
    /// <summary>
    /// The dry pump: DI diRunning; errors DI diOverload and diTempAlarm (an error posts an alarm);
    /// warnings DI diTempWarning, diN2Alarm and diWaterFlowAlarm; AI aiN2Pressure and aiWaterFlow.
    /// </summary>
    public class IoPump : BaseDevice, IDevice
    {
        private readonly string _diRunning;
        private readonly string _diOverload;
        private readonly string _diTempAlarm;
        private readonly string _diTempWarning;
        private readonly string _diN2Alarm;
        private readonly string _diWaterFlowAlarm;
        private readonly string _aiN2Pressure;
        private readonly string _aiWaterFlow;
        /// <summary>
        /// One edge trigger serves both error inputs, so a second error that starts while the first
        /// is still on raises no new edge and posts nothing.
        /// </summary>
        private readonly R_TRIG _error = new R_TRIG();

        public IoPump(string module, XmlElement node)
            : base(module, node.GetAttribute("id"), node.GetAttribute("display"), node.GetAttribute("schematicId"))
        {
            _diRunning = node.GetAttribute("diRunning");
            _diOverload = node.GetAttribute("diOverload");
            _diTempAlarm = node.GetAttribute("diTempAlarm");
            _diTempWarning = node.GetAttribute("diTempWarning");
            _diN2Alarm = node.GetAttribute("diN2Alarm");
            _diWaterFlowAlarm = node.GetAttribute("diWaterFlowAlarm");
            _aiN2Pressure = node.GetAttribute("aiN2Pressure");
            _aiWaterFlow = node.GetAttribute("aiWaterFlow");
        }

        public bool IsRunning
        {
            get { return IO.GetDI(_diRunning); }
        }

        public bool HasError
        {
            get { return IO.GetDI(_diOverload) || IO.GetDI(_diTempAlarm); }
        }

        public bool HasWarning
        {
            get { return IO.GetDI(_diTempWarning) || IO.GetDI(_diN2Alarm) || IO.GetDI(_diWaterFlowAlarm); }
        }

        public bool Initialize()
        {
            SubscribeValue("IsRunning", () => IsRunning);
            SubscribeValue("HasError", () => HasError);
            SubscribeValue("HasWarning", () => HasWarning);
            SubscribeValue("N2PressureValue", () => IO.GetAI(_aiN2Pressure));
            SubscribeValue("WaterFlowValue", () => IO.GetAI(_aiWaterFlow));
            return true;
        }

        public void Terminate()
        {
        }

        public void Monitor()
        {
            _error.CLK = HasError;
            if (_error.Q)
                PostAlarm(IO.GetDI(_diOverload) ? "pump overload" : "pump over temperature");
        }

        public void Reset()
        {
            _error.RST = true;
        }
    }
}
