using Torrozo.Core.RT.Device.Unit;

namespace Torrozo.Core.RT.Key
{
    /// <summary>
    /// Holds the PLC clock it is given at start-up; no key rule is defined here.
    /// </summary>
    public class KeyManager
    {
        private IoPlcDateTime _plcDateTime;

        public void Initialize(IoPlcDateTime plcDateTime)
        {
            _plcDateTime = plcDateTime;
        }
    }
}
