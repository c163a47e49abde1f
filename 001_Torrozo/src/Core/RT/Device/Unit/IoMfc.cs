using System;
using System.Diagnostics;
using System.Globalization;
using System.Xml;
using Torrozo.Core.Common.DeviceData;
using Torrozo.Core.RT.SCCore;

namespace Torrozo.Core.RT.Device.Unit
{
    /// <summary>
    /// A mass flow controller (sccm): AO aoSetPoint is the flow set point, AI aiFeedBack the flow.
    /// It is out of tolerance while the flow is further than System_MfcFlowAlarmRange from the set
    /// point; after a ramp has ended, staying out of tolerance longer than System_MfcFlowAlarmTime
    /// (s) posts one alarm. Operation "&lt;Name&gt;.Ramp" (value in sccm, time = ramp ms).
    /// </summary>
    public class IoMfc : BaseDevice, IDevice
    {
        private readonly object _lock = new object();
        private readonly string _aoSetPoint;
        private readonly string _aiFeedBack;
        private readonly Stopwatch _ramp = new Stopwatch();
        private readonly Stopwatch _outOfTolerance = new Stopwatch();
        private double _rampFrom;
        private double _rampTo;
        private int _rampTime;
        private bool _alarmPosted;

        public IoMfc(string module, XmlElement node)
            : base(module, node.GetAttribute("id"), node.GetAttribute("display"), node.GetAttribute("schematicId"))
        {
            _aoSetPoint = node.GetAttribute("aoSetPoint");
            _aiFeedBack = node.GetAttribute("aiFeedBack");
        }

        public double FeedBack
        {
            get { return IO.GetAI(_aiFeedBack); }
        }

        /// <summary>
        /// The set point now given to the MFC; during a ramp it moves toward the ramp's target.
        /// </summary>
        public double SetPoint
        {
            get { return IO.GetAO(_aoSetPoint); }
        }

        public bool IsOutOfTolerance
        {
            get { return Math.Abs(FeedBack - SetPoint) > SC.GetValue<double>("System_MfcFlowAlarmRange"); }
        }

        /// <summary>
        /// Moves the set point to setpoint linearly over time ms, or at once for 0.
        /// </summary>
        public void Ramp(double setpoint, int time = 0)
        {
            lock (_lock)
            {
                _rampFrom = SetPoint;
                _rampTo = setpoint;
                _rampTime = time;
                _ramp.Restart();
                Step();
            }
        }

        public bool Initialize()
        {
            SubscribeData(() => new AITMfcData { DeviceName = Name, DisplayName = Display, SetPoint = SetPoint, FeedBack = FeedBack });
            SubscribeValue("FeedBack", () => FeedBack);
            SubscribeValue("SetPoint", () => SetPoint);
            RegisterOperation("Ramp", (out string reason, int time, object[] param) =>
            {
                reason = "";
                Ramp(Convert.ToDouble(param[0], CultureInfo.InvariantCulture), time);
                return true;
            });
            return true;
        }

        public void Terminate()
        {
        }

        public void Monitor()
        {
            bool ramping;
            lock (_lock)
            {
                Step();
                ramping = _ramp.IsRunning;
            }

            if (ramping || !IsOutOfTolerance)
            {
                _outOfTolerance.Reset();
                _alarmPosted = false;
                return;
            }

            _outOfTolerance.Start();
            if (!_alarmPosted && _outOfTolerance.Elapsed.TotalSeconds > SC.GetValue<double>("System_MfcFlowAlarmTime"))
            {
                _alarmPosted = true;
                PostAlarm(string.Format("flow {0:F1} is out of tolerance of set point {1:F1}", FeedBack, SetPoint));
            }
        }

        public void Reset()
        {
            _outOfTolerance.Reset();
            _alarmPosted = false;
        }

        /// <summary>
        /// Writes the ramp's set point for now; the ramp ends when it reaches its target.
        /// </summary>
        private void Step()
        {
            if (!_ramp.IsRunning)
                return;
            double part = _rampTime <= 0 ? 1 : Math.Min(1, _ramp.ElapsedMilliseconds / (double)_rampTime);
            IO.SetAO(_aoSetPoint, (float)(_rampFrom + (_rampTo - _rampFrom) * part));
            if (part >= 1)
                _ramp.Reset();
        }
    }
}
