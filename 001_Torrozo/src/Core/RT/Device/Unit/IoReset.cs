/*
 * Turns an alarm reset into a one-second pulse on a PLC digital output. Reset sets the output and
 * starts a stopwatch, and the first monitor cycle at or after 1000 ms clears the output.
 */
using System.Diagnostics;
using System.Xml;

namespace Torrozo.Core.RT.Device.Unit
{
    /// <summary>
    /// The PLC's reset input: an alarm reset pulses DO do for one second.
    /// </summary>
    public class IoReset : BaseDevice, IDevice
    {
        private const int PulseMs = 1000;

        private readonly string _do;
        private readonly Stopwatch _pulse = new Stopwatch();

        public IoReset(string module, XmlElement node)
            : base(module, node.GetAttribute("id"), node.GetAttribute("display"), node.GetAttribute("schematicId"))
        {
            _do = node.GetAttribute("do");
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
            if (_pulse.IsRunning && _pulse.ElapsedMilliseconds >= PulseMs)
            {
                _pulse.Reset();
                string reason;
                // Resetting the stopwatch first keeps this branch from running again; any refusal
                // reason from SetDO is dropped.
                IO.SetDO(_do, false, out reason);
            }
        }

        public void Reset()
        {
            string reason;
            IO.SetDO(_do, true, out reason);
            _pulse.Restart();
        }
    }
}
