using Torrozo.Core.Common.DeviceData;
using Torrozo.Core.RT.Device;
using Torrozo.Core.RT.SCCore;
using Torrozo.Triton160.Common;

namespace Torrozo.RT
{
    /// <summary>
    /// Settings that the system keeps in SC and hands to the devices at start.
    /// </summary>
    public static class RtInstance
    {
        /// <summary>
        /// Gives the RF match the mode and capacitor positions kept in SC (System_MatchMode,
        /// System_MatchPositionC1/C2), which the RF screen saves along with each change it makes.
        /// </summary>
        public static void SetDefaultConfig()
        {
            DEVICE.Do(string.Format("{0}.{1}", TritonDevice.Rf, AITRfOperation.MatchMode), 0, false, SC.GetValue<int>("System_MatchMode"));
            DEVICE.Do(string.Format("{0}.{1}", TritonDevice.Rf, AITRfOperation.MatchPositionC1), 0, false, SC.GetValue<double>("System_MatchPositionC1"));
            DEVICE.Do(string.Format("{0}.{1}", TritonDevice.Rf, AITRfOperation.MatchPositionC2), 0, false, SC.GetValue<double>("System_MatchPositionC2"));
        }
    }
}
