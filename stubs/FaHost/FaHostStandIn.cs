/*
 * Stand-in for the factory host connection (the SECS/GEM driver behind IFaHost). It is not a
 * host: no SECS/GEM message is sent or received. It keeps the communication and control states
 * that Enable/Disable and SetLocalControl/SetRemoteControl move, writes the events and alarms the
 * equipment reports to RT's log, and takes the host's remote commands as text lines on
 * 127.0.0.1:CommandPort, one command a line, answering OK or the equipment's reason:
 *   RunRecipe <lot> <recipe> | Start | Pause | Resume | Abort | Remote | Local
 * It is compiled into the RT program (RT.csproj) and created by FaManager when System_EnableFa
 * is set.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Torrozo.Core.RT.Log;

namespace Torrozo.RT.FactoryAutomation
{
    /// <summary>
    /// Initialize sets the equipment callback and the Disabled and EquipmentOffline states, then
    /// starts the loopback listener, whose accept loop serves each client on its own background
    /// thread, so it must come first. Each line is split on spaces and handed to the callback, so a
    /// blank line gets the unknown-command reason and a RunRecipe without exactly two arguments is
    /// refused before the callback sees it. IsConnected is true only between Enable and Disable,
    /// while Remote and Local move the control state whatever the communication state is. Terminate
    /// disables, then stops the listener, which ends the accept loop.
    /// </summary>
    public class FaHostStandIn : IFaHost
    {
        public const int CommandPort = 8776;

        private IHostCallback _equipment;
        private TcpListener _listener;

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

        public void Initialize(IHostCallback equipment, string modelFile)
        {
            _equipment = equipment;
            FaCommunicationState = "Disabled";
            FaControlState = "EquipmentOffline";
            _listener = new TcpListener(IPAddress.Loopback, CommandPort);
            _listener.Start();
            new Thread(Listen) { IsBackground = true }.Start();
            LOG.Write("FA host stand-in initialized, model " + modelFile + ", host commands on 127.0.0.1:" + CommandPort);
        }

        public void Terminate()
        {
            Disable();
            _listener.Stop();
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
            LOG.Write("FA host event " + eventName + Format(dvid));
        }

        public void NotifyAlarm(string alarmName, Dictionary<string, string> dvid)
        {
            LOG.Write("FA host alarm " + alarmName + Format(dvid));
        }

        private static string Format(Dictionary<string, string> dvid)
        {
            return dvid == null ? string.Empty : " " + string.Join(", ", dvid.Select(v => v.Key + "=" + v.Value));
        }

        private void Listen()
        {
            try
            {
                while (true)
                {
                    TcpClient client = _listener.AcceptTcpClient();
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
            }
            catch (SocketException)
            {
                // The listener was stopped by Terminate.
            }
        }

        private void Serve(TcpClient client)
        {
            using (client)
            using (var reader = new StreamReader(client.GetStream()))
            using (var writer = new StreamWriter(client.GetStream()) { AutoFlush = true })
            {
                try
                {
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        string reason;
                        writer.WriteLine(Command(line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries), out reason) ? "OK" : reason);
                    }
                }
                catch (IOException)
                {
                    // The host closed the connection.
                }
            }
        }

        private bool Command(string[] words, out string reason)
        {
            LOG.Write("FA host command " + string.Join(" ", words));
            reason = string.Empty;
            switch (words.Length == 0 ? string.Empty : words[0])
            {
                case "RunRecipe":
                    if (words.Length == 3)
                        return _equipment.RunRecipe(words[1], words[2], out reason);
                    reason = "RunRecipe needs a lot and a recipe";
                    return false;
                case "Start": return _equipment.Start(out reason);
                case "Pause": return _equipment.Pause(out reason);
                case "Resume": return _equipment.Resume(out reason);
                case "Abort": return _equipment.Abort(out reason);
                case "Remote": SetRemoteControl(); return true;
                case "Local": SetLocalControl(); return true;
            }
            reason = "Unknown command, use RunRecipe <lot> <recipe>, Start, Pause, Resume, Abort, Remote or Local";
            return false;
        }
    }
}
