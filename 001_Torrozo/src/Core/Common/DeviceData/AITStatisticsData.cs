using System.Runtime.Serialization;

namespace Torrozo.Core.Common.DeviceData
{
    /// <summary>
    /// An on-time counter: Value hours since the last PM reset, against PMInterval hours.
    /// </summary>
    [DataContract]
    public class AITStatisticsData
    {
        [DataMember]
        public string DeviceName { get; set; }

        [DataMember]
        public string DisplayName { get; set; }

        [DataMember]
        public double Value { get; set; }

        [DataMember]
        public double PMInterval { get; set; }

        [DataMember]
        public bool IsPMNeeded { get; set; }

        [DataMember]
        public bool EnableAlarm { get; set; }
    }
}
