/*
 * Stand-in for the factory host connection (the SECS/GEM driver behind IFaHost). It is not a
 * host: no SECS/GEM message is sent or received. It keeps the communication and control states
 * that Enable/Disable and SetLocalControl/SetRemoteControl move, and records the events and
 * alarms the equipment reports, so that FaManager's code runs here. It is compiled into the RT
 * program (RT.csproj) and created by FaManager when System_EnableFa is set.
 */
using System.Collections.Generic;
using Torrozo.Core.RT.Log;

namespace Torrozo.RT.FactoryAutomation
{
    public class FaHostStandIn : IFaHost
    {
        private readonly List<KeyValuePair<string, Dictionary<string, string>>> _reports = new List<KeyValuePair<string, Dictionary<string, string>>>();

        public string FaCommunicationState { get; private set; }
        public string FaControlState { get; private set; }
        public string FaControlSubState { get { return string.Empty; } }
        public bool IsConnected { get { return FaCommunicationState == "EnabledCommunicating"; } }

        public int SpoolingState { get { return 0; } }
        public string SpoolingActual { get { return "0"; } }
        public string SpoolingTotal { get { return "0"; } }
        public string SpoolingFullTime { get { return string.Empty; } }
        public string SpoolingStartTime { get { return string.Empty; } }
        public bool IsSpoolingEnable { get { return false; } }

        /// <summary>
        /// The events and alarms reported so far, by name with their data values.
        /// </summary>
        public List<KeyValuePair<string, Dictionary<string, string>>> Reports
        {
            get { lock (_reports) return new List<KeyValuePair<string, Dictionary<string, string>>>(_reports); }
        }

        public void Initialize(IHostCallback equipment, string modelFile)
        {
            FaCommunicationState = "Disabled";
            FaControlState = "EquipmentOffline";
            LOG.Write("FA host stand-in initialized, model " + modelFile);
        }

        public void Terminate()
        {
            Disable();
        }

        public void Enable()
        {
            FaCommunicationState = "EnabledCommunicating";
            FaControlState = "OnlineLocal";
        }

        public void Disable()
        {
            FaCommunicationState = "Disabled";
            FaControlState = "EquipmentOffline";
        }

        public void SetLocalControl()
        {
            FaControlState = "OnlineLocal";
        }

        public void SetRemoteControl()
        {
            FaControlState = "OnlineRemote";
        }

        public void NotifyEvent(string eventName, Dictionary<string, string> dvid)
        {
            Report(eventName, dvid);
        }

        public void NotifyAlarm(string alarmName, Dictionary<string, string> dvid)
        {
            Report(alarmName, dvid);
        }

        private void Report(string name, Dictionary<string, string> dvid)
        {
            lock (_reports)
                _reports.Add(new KeyValuePair<string, Dictionary<string, string>>(name, dvid));
        }
    }
}
