using System.Runtime.Serialization;

namespace Torrozo.Core.Common.DeviceData
{
    /// <summary>
    /// A valve, published as "Device.System.&lt;valve&gt;": SetPoint is the open command, Feedback
    /// the open state.
    /// </summary>
    [DataContract]
    public class AITValveData
    {
        [DataMember]
        public string DeviceName { get; set; }

        [DataMember]
        public string DisplayName { get; set; }

        [DataMember]
        public bool SetPoint { get; set; }

        [DataMember]
        public bool Feedback { get; set; }
    }
}
