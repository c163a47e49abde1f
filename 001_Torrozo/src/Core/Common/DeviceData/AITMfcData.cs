using System.Runtime.Serialization;

namespace Torrozo.Core.Common.DeviceData
{
    /// <summary>
    /// A mass flow controller, published as "Device.System.&lt;mfc&gt;" (flows in sccm).
    /// </summary>
    [DataContract]
    public class AITMfcData
    {
        [DataMember]
        public string DeviceName { get; set; }

        [DataMember]
        public string DisplayName { get; set; }

        [DataMember]
        public double SetPoint { get; set; }

        [DataMember]
        public double FeedBack { get; set; }
    }
}
