/*
 * Checks chamber pressure against its set point on each monitor cycle and posts one alarm when it
 * stays out of tolerance too long. The EnableTolerance flag is set from outside, gates the check
 * and is published as a value. A stopwatch measures the continuous time out of tolerance, and a
 * flag limits the alarm to one post until the pressure returns to range or Reset runs.
 */
using System;
using System.Diagnostics;
using System.Xml;
using Torrozo.Core.RT.SCCore;

namespace Torrozo.Core.RT.Device.Unit
{
    /// <summary>
    /// Pressure tolerance of the chamber: while EnableTolerance is on and a pressure set point (AO
    /// aoPressureSetPoint) is given, a pressure (AI aiPressure) further than
    /// System_GasFlowPressureAlarmRange from it for longer than System_GasFlowPressureAlarmTime (s)
    /// posts one alarm.
    /// </summary>
    public class IoPressureControl : BaseDevice, IDevice
    {
        private readonly string _aiPressure;
        private readonly string _aoPressureSetPoint;
        private readonly Stopwatch _outOfTolerance = new Stopwatch();
        private bool _alarmPosted;

        public IoPressureControl(string module, XmlElement node)
            : base(module, node.GetAttribute("id"), node.GetAttribute("display"), node.GetAttribute("schematicId"))
        {
            _aiPressure = node.GetAttribute("aiPressure");
            _aoPressureSetPoint = node.GetAttribute("aoPressureSetPoint");
        }

        public bool EnableTolerance { get; set; }

        public bool Initialize()
        {
            SubscribeValue("EnableTolerance", () => EnableTolerance);
            return true;
        }

        public void Terminate()
        {
        }

        public void Monitor()
        {
            double setPoint = IO.GetAO(_aoPressureSetPoint);
            // Any of three cases clears the timer and re-arms the alarm: checking is off, there is
            // no positive set point, or the pressure is within range. For example, with set point
            // 100 and range 5, a pressure of 104 passes and 106 starts the timer.
            if (!EnableTolerance || setPoint <= 0 || Math.Abs(IO.GetAI(_aiPressure) - setPoint) <= SC.GetValue<double>("System_GasFlowPressureAlarmRange"))
            {
                _outOfTolerance.Reset();
                _alarmPosted = false;
                return;
            }

            // Start keeps counting if the stopwatch is already running, so the elapsed time spans
            // consecutive out-of-range cycles.
            _outOfTolerance.Start();
            if (!_alarmPosted && _outOfTolerance.Elapsed.TotalSeconds > SC.GetValue<double>("System_GasFlowPressureAlarmTime"))
            {
                _alarmPosted = true;
                PostAlarm(string.Format("pressure {0:F0} is out of tolerance of set point {1:F0}", IO.GetAI(_aiPressure), setPoint));
            }
        }

        public void Reset()
        {
            _outOfTolerance.Reset();
            _alarmPosted = false;
        }
    }
}
