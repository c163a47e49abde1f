using System;
using System.Diagnostics;
using System.Globalization;
using System.Xml;
using Torrozo.Core.Common.DeviceData;
using Torrozo.Core.RT.SCCore;

namespace Torrozo.Core.RT.Device.Unit
{
    /// <summary>
    /// A valve: DO doOpen opens it, DI diOpen reports it open. When the feedback stays apart from
    /// the command longer than System_ValveFeedbackAlarmTime (s), one alarm is posted; it is posted
    /// again only after the feedback has followed or after a reset. Operation "&lt;Name&gt;.TurnValve"
    /// (true = open).
    /// </summary>
    public class IoValve : BaseDevice, IDevice
    {
        private readonly string _doOpen;
        private readonly string _diOpen;
        private readonly Stopwatch _apart = new Stopwatch();
        private bool _alarmPosted;

        public IoValve(string module, XmlElement node)
            : base(module, node.GetAttribute("id"), node.GetAttribute("display"), node.GetAttribute("schematicId"))
        {
            _doOpen = node.GetAttribute("doOpen");
            _diOpen = node.GetAttribute("diOpen");
        }

        /// <summary>
        /// true = open, from the feedback.
        /// </summary>
        public bool Status
        {
            get { return IO.GetDI(_diOpen); }
        }

        private bool SetPoint
        {
            get { return IO.GetDO(_doOpen); }
        }

        /// <summary>
        /// false with the reason when the interlock refuses.
        /// </summary>
        public bool TurnValve(bool open, out string reason)
        {
            return IO.SetDO(_doOpen, open, out reason);
        }

        public bool Initialize()
        {
            SubscribeData(() => new AITValveData { DeviceName = Name, DisplayName = Display, SetPoint = SetPoint, Feedback = Status });
            SubscribeValue("Status", () => Status);
            SubscribeValue("SetPoint", () => SetPoint);
            RegisterOperation("TurnValve", (out string reason, int time, object[] param) =>
                TurnValve(Convert.ToBoolean(param[0], CultureInfo.InvariantCulture), out reason));
            return true;
        }

        public void Terminate()
        {
        }

        public void Monitor()
        {
            if (Status == SetPoint)
            {
                _apart.Reset();
                _alarmPosted = false;
                return;
            }

            _apart.Start();
            if (!_alarmPosted && _apart.Elapsed.TotalSeconds > SC.GetValue<double>("System_ValveFeedbackAlarmTime"))
            {
                _alarmPosted = true;
                PostAlarm(string.Format("valve feedback is not {0} in {1} s", SetPoint ? "open" : "closed", SC.GetValue<double>("System_ValveFeedbackAlarmTime")));
            }
        }

        public void Reset()
        {
            _apart.Reset();
            _alarmPosted = false;
        }
    }
}
