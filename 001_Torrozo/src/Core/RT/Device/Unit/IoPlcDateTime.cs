/*
 * Builds the PLC's clock as a DateTime from six analog inputs each time Value is read; it
 * publishes nothing and has no work on monitor, reset or shutdown.
 */
using System;
using System.Xml;

namespace Torrozo.Core.RT.Device.Unit
{
    /// <summary>
    /// The PLC's clock on AI aiYear (two digits), aiMonth, aiDay, aiHour, aiMinute and aiSecond.
    /// </summary>
    public class IoPlcDateTime : BaseDevice, IDevice
    {
        private readonly string[] _ai;

        public IoPlcDateTime(string module, XmlElement node)
            : base(module, node.GetAttribute("id"), node.GetAttribute("display"), node.GetAttribute("schematicId"))
        {
            // Value reads indices 0 to 5 as year, month, day, hour, minute and second, so this
            // order must match.
            _ai = new[]
            {
                node.GetAttribute("aiYear"), node.GetAttribute("aiMonth"), node.GetAttribute("aiDay"),
                node.GetAttribute("aiHour"), node.GetAttribute("aiMinute"), node.GetAttribute("aiSecond"),
            };
        }

        /// <summary>
        /// DateTime.MinValue until the PLC has sent a valid date.
        /// </summary>
        public DateTime Value
        {
            get
            {
                try
                {
                    // Each AI is truncated to int and the year is offset by 2000, so a two-digit
                    // value v becomes 2000 + v. A month of 0, or day 31 in a 30-day month, makes
                    // the constructor throw ArgumentOutOfRangeException, which is caught below.
                    return new DateTime(2000 + (int)IO.GetAI(_ai[0]), (int)IO.GetAI(_ai[1]), (int)IO.GetAI(_ai[2]),
                        (int)IO.GetAI(_ai[3]), (int)IO.GetAI(_ai[4]), (int)IO.GetAI(_ai[5]));
                }
                catch (ArgumentOutOfRangeException)
                {
                    return DateTime.MinValue;
                }
            }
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
        }

        public void Reset()
        {
        }
    }
}
