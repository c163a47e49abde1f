using System.Runtime.Serialization;

namespace Torrozo.Core.Common.DeviceData
{
    /// <summary>
    /// The emergency-off circuit: true while the main contactor is on, and true while the stop
    /// button is released.
    /// </summary>
    [DataContract]
    public class AITEmoData
    {
        [DataMember]
        public string DeviceName { get; set; }

        [DataMember]
        public bool MainContactorSignal { get; set; }

        [DataMember]
        public bool StopButtonSignal { get; set; }
    }
}
