using System.Diagnostics;
using System.Xml;
using Torrozo.Core.RT.SCCore;

namespace Torrozo.Core.RT.Device.Unit
{
    /// <summary>
    /// The PLC heartbeat: a counter written to AO aoHeartbeat every second, which the PLC echoes on
    /// AI aiFeedback. Once the echo has been seen, an echo that stops changing for longer than
    /// System_PlcHeartbeatTimeout (s) posts one alarm.
    /// </summary>
    public class IoHeartbeat : BaseDevice, IDevice
    {
        private readonly string _aoHeartbeat;
        private readonly string _aiFeedback;
        private readonly Stopwatch _beat = new Stopwatch();
        private readonly Stopwatch _sinceEcho = new Stopwatch();
        private int _counter;
        private float _lastEcho;
        private bool _alarmPosted;

        public IoHeartbeat(string module, XmlElement node)
            : base(module, node.GetAttribute("id"), node.GetAttribute("display"), node.GetAttribute("schematicId"))
        {
            _aoHeartbeat = node.GetAttribute("aoHeartbeat");
            _aiFeedback = node.GetAttribute("aiFeedback");
        }

        public bool Initialize()
        {
            return true;
        }

        public void Terminate()
        {
        }

        public void Monitor()
        {
            if (!_beat.IsRunning || _beat.ElapsedMilliseconds >= 1000)
            {
                _beat.Restart();
                _counter = _counter % 255 + 1;
                IO.SetAO(_aoHeartbeat, _counter);
            }

            float echo = IO.GetAI(_aiFeedback);
            if (echo != _lastEcho)
            {
                _lastEcho = echo;
                _sinceEcho.Restart();
                _alarmPosted = false;
            }
            else if (!_alarmPosted && _sinceEcho.IsRunning && _sinceEcho.Elapsed.TotalSeconds > SC.GetValue<double>("System_PlcHeartbeatTimeout"))
            {
                _alarmPosted = true;
                PostAlarm("PLC heartbeat lost");
            }
        }

        public void Reset()
        {
            if (_sinceEcho.IsRunning)
                _sinceEcho.Restart();
            _alarmPosted = false;
        }
    }
}
