using System.Runtime.Serialization;

namespace Torrozo.Core.Common.DeviceData
{
    /// <summary>
    /// A pressure reading, published as "Device.System.&lt;meter&gt;".
    /// </summary>
    [DataContract]
    public class AITPressureMeterData
    {
        [DataMember]
        public string DeviceName { get; set; }

        [DataMember]
        public double FeedBack { get; set; }

        [DataMember]
        public string Unit { get; set; }
    }
}
