/*
 * Accumulates the on-time of a digital input in hours, held in memory under a lock and persisted
 * to a setting. Initialize loads the stored count and starts the cycle stopwatch; each Monitor
 * call measures the time since the previous call and adds it only while the input is on, writing
 * the count back once 60 s of on-time has built up. The ResetPMInterval operation zeroes and saves
 * the count, and Terminate saves it a final time.
 */
using System.Diagnostics;
using System.Xml;
using Torrozo.Core.Common.DeviceData;
using Torrozo.Core.RT.SCCore;

namespace Torrozo.Core.RT.Device.Unit
{
    /// <summary>
    /// Counts the hours DI di is on since the last PM (operation ResetPMInterval). The count is
    /// kept in setting scValue, saved at least every minute of on-time; PM is needed once it
    /// reaches setting scPMInterval (h), and setting scEnableAlarm then stops recipes from
    /// starting.
    /// </summary>
    public class IoStatistics : BaseDevice, IDevice
    {
        /// <summary>
        /// On-time seconds that may build up before the hour count is written back; if the process
        /// stops without Terminate, the unsaved on-time since the last save is lost.
        /// </summary>
        private const double SaveSeconds = 60;

        private readonly object _lock = new object();
        private readonly string _di;
        private readonly string _scValue;
        private readonly string _scPMInterval;
        private readonly string _scEnableAlarm;
        private readonly Stopwatch _cycle = new Stopwatch();
        private double _hours;
        /// <summary>
        /// Seconds of on-time since the last save; compared against SaveSeconds and zeroed on each
        /// save or reset.
        /// </summary>
        private double _unsavedSeconds;

        public IoStatistics(string module, XmlElement node)
            : base(module, node.GetAttribute("id"), node.GetAttribute("display"), node.GetAttribute("schematicId"))
        {
            _di = node.GetAttribute("di");
            _scValue = node.GetAttribute("scValue");
            _scPMInterval = node.GetAttribute("scPMInterval");
            _scEnableAlarm = node.GetAttribute("scEnableAlarm");
        }

        public bool IsPMNeeded
        {
            get { return Value >= PMInterval; }
        }

        public bool EnableAlarm
        {
            get { return SC.GetValue<bool>(_scEnableAlarm); }
        }

        private double Value
        {
            get
            {
                lock (_lock)
                {
                    return _hours;
                }
            }
        }

        private double PMInterval
        {
            get { return SC.GetValue<double>(_scPMInterval); }
        }

        public bool Initialize()
        {
            _hours = SC.GetValue<double>(_scValue);
            _cycle.Start();
            SubscribeData(() => new AITStatisticsData { DeviceName = Name, DisplayName = Display, Value = Value, PMInterval = PMInterval, IsPMNeeded = IsPMNeeded, EnableAlarm = EnableAlarm });
            SubscribeValue("Value", () => Value);
            RegisterOperation(AITStatisticsOperation.ResetPMInterval.ToString(), (out string reason, int time, object[] param) =>
            {
                reason = "";
                lock (_lock)
                {
                    _hours = 0;
                    _unsavedSeconds = 0;
                    SC.SetItemValue(_scValue, _hours);
                }
                return true;
            });
            return true;
        }

        public void Terminate()
        {
            lock (_lock)
            {
                SC.SetItemValue(_scValue, _hours);
            }
        }

        public void Monitor()
        {
            double seconds = _cycle.Elapsed.TotalSeconds;
            // Restarting before the input check means off-time is measured and discarded, so it
            // never counts once the input turns on.
            _cycle.Restart();
            if (!IO.GetDI(_di))
                return;

            lock (_lock)
            {
                // Example: a 0.5 s cycle adds 0.5 / 3600 ≈ 0.000139 h; 120 such cycles with the
                // input on reach 60 s and trigger a save.
                _hours += seconds / 3600;
                _unsavedSeconds += seconds;
                if (_unsavedSeconds >= SaveSeconds)
                {
                    _unsavedSeconds = 0;
                    SC.SetItemValue(_scValue, _hours);
                }
            }
        }

        public void Reset()
        {
        }
    }
}
