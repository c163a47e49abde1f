/*
 * Drives the RF generator and its match through IO points named by the device element, and
 * publishes their state as a data record and as single values. Operations are registered under
 * both recipe names and AITRfOperation names, with Power and EnableRf sharing the SetPower and
 * SetPowerOnOff delegates. Every operation takes its value from param[0], ignores the ramp time
 * and completes at once, never returning null.
 */
using System;
using System.Globalization;
using System.Xml;
using Torrozo.Core.Common.DeviceData;
using Torrozo.Core.Util;

namespace Torrozo.Core.RT.Device.Unit
{
    /// <summary>
    /// The RF generator (W) and its match. DO doOn switches RF, DI diOn reports it on, AO aoPower
    /// is the power set point, AI aiForwardPower/aiReflectPower the powers; the match takes its
    /// mode (AITRfMatchMode) on aoMatchMode (reported on aiMatchMode) and its capacitor positions
    /// (0 to 100) on aoMatchC1/aoMatchC2. DI diOverTemp rising posts an alarm.
    /// Operations: recipe SetPower, SetPowerOnOff; operator AITRfOperation.
    /// </summary>
    public class IoRf : BaseDevice, IDevice
    {
        private readonly string _doOn;
        private readonly string _diOn;
        private readonly string _aoPower;
        private readonly string _aiForwardPower;
        private readonly string _aiReflectPower;
        private readonly string _aoMatchMode;
        private readonly string _aiMatchMode;
        private readonly string _aoMatchC1;
        private readonly string _aoMatchC2;
        private readonly string _diOverTemp;
        /// <summary>
        /// Parsed once with invariant culture and only passed on in the data record; it scales no
        /// value written here. A non-numeric attribute makes the constructor throw.
        /// </summary>
        private readonly double _scalePower;
        private readonly R_TRIG _overTemp = new R_TRIG();

        public IoRf(string module, XmlElement node)
            : base(module, node.GetAttribute("id"), node.GetAttribute("display"), node.GetAttribute("schematicId"))
        {
            _doOn = node.GetAttribute("doOn");
            _diOn = node.GetAttribute("diOn");
            _aoPower = node.GetAttribute("aoPower");
            _aiForwardPower = node.GetAttribute("aiForwardPower");
            _aiReflectPower = node.GetAttribute("aiReflectPower");
            _aoMatchMode = node.GetAttribute("aoMatchMode");
            _aiMatchMode = node.GetAttribute("aiMatchMode");
            _aoMatchC1 = node.GetAttribute("aoMatchC1");
            _aoMatchC2 = node.GetAttribute("aoMatchC2");
            _diOverTemp = node.GetAttribute("diOverTemp");
            _scalePower = double.Parse(node.GetAttribute("scalePower"), CultureInfo.InvariantCulture);
        }

        public bool IsRfOn
        {
            get { return IO.GetDI(_diOn); }
        }

        public double RFForwardPower
        {
            get { return IO.GetAI(_aiForwardPower); }
        }

        public double PowerSetPoint
        {
            get { return IO.GetAO(_aoPower); }
        }

        /// <summary>
        /// reason is set when the interlock refuses.
        /// </summary>
        public bool SetPowerOnOff(bool on, ref string reason)
        {
            // IO.SetDO returns false when it refuses. Only then is reason overwritten, so on
            // success the caller's reason stays as passed in.
            string refused;
            if (IO.SetDO(_doOn, on, out refused))
                return true;
            reason = refused;
            return false;
        }

        public bool SetMatchMode(int mode, ref string reason)
        {
            // The result is whether the AO write succeeded; the mode is written as its numeric
            // value.
            return IO.SetAO(_aoMatchMode, mode);
        }

        public bool Initialize()
        {
            // The record is built anew on each call, so it reflects the IO at that moment.
            // MatchMode comes from the AI readback, so it shows what the match reports rather than
            // what was commanded.
            SubscribeData(() => new AITRfData
            {
                DeviceName = Name,
                IsRfOn = IsRfOn,
                MatchMode = (int)IO.GetAI(_aiMatchMode),
                MatchPositionC1SetPoint = IO.GetAO(_aoMatchC1),
                MatchPositionC2SetPoint = IO.GetAO(_aoMatchC2),
                PowerSetPoint = PowerSetPoint,
                ScalePower = _scalePower,
            });
            SubscribeValue("IsRfOn", () => IsRfOn);
            SubscribeValue("RFForwardPower", () => RFForwardPower);
            SubscribeValue("RFReflectPower", () => IO.GetAI(_aiReflectPower));
            SubscribeValue("PowerSetPoint", () => PowerSetPoint);

            // For example, param[0] = "300" becomes 300.0 and is written as the float power set
            // point in W; because time is ignored, there is no ramp.
            DeviceOperation setPower = (out string reason, int time, object[] param) =>
            {
                reason = "";
                return IO.SetAO(_aoPower, (float)Number(param));
            };
            DeviceOperation setPowerOnOff = (out string reason, int time, object[] param) =>
            {
                reason = "";
                // Convert.ToBoolean accepts a bool or the strings "True" and "False"; other text
                // throws FormatException out of the delegate.
                return SetPowerOnOff(Convert.ToBoolean(param[0], CultureInfo.InvariantCulture), ref reason);
            };
            RegisterOperation("SetPower", setPower);
            RegisterOperation("SetPowerOnOff", setPowerOnOff);
            RegisterOperation(AITRfOperation.Power.ToString(), setPower);
            RegisterOperation(AITRfOperation.EnableRf.ToString(), setPowerOnOff);
            RegisterOperation(AITRfOperation.MatchMode.ToString(), (out string reason, int time, object[] param) =>
            {
                reason = "";
                return SetMatchMode((int)Number(param), ref reason);
            });
            RegisterOperation(AITRfOperation.MatchPositionC1.ToString(), (out string reason, int time, object[] param) =>
            {
                reason = "";
                return IO.SetAO(_aoMatchC1, (float)Number(param));
            });
            RegisterOperation(AITRfOperation.MatchPositionC2.ToString(), (out string reason, int time, object[] param) =>
            {
                reason = "";
                return IO.SetAO(_aoMatchC2, (float)Number(param));
            });
            return true;
        }

        public void Terminate()
        {
        }

        public void Monitor()
        {
            // An edge trigger, so a lasting over-temperature posts once rather than on every
            // cycle.
            _overTemp.CLK = IO.GetDI(_diOverTemp);
            if (_overTemp.Q)
                PostAlarm("RF generator over temperature");
        }

        public void Reset()
        {
            _overTemp.RST = true;
        }

        /// <summary>
        /// Parses with invariant culture, so "12.5" reads as 12.5 whatever the system locale; an
        /// empty array throws IndexOutOfRangeException.
        /// </summary>
        private static double Number(object[] param)
        {
            return Convert.ToDouble(param[0], CultureInfo.InvariantCulture);
        }
    }
}
