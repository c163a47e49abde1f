using System.Runtime.Serialization;

namespace Torrozo.Core.Common.DeviceData
{
    /// <summary>
    /// The signal tower's lights, published as "Device.System.SignalTower".
    /// </summary>
    [DataContract]
    public class AITSignalTowerData
    {
        [DataMember]
        public string DeviceName { get; set; }

        [DataMember]
        public string DeviceSchematicId { get; set; }

        [DataMember]
        public string DisplayName { get; set; }

        [DataMember]
        public bool IsBlueLightOn { get; set; }

        [DataMember]
        public bool IsGreenLightOn { get; set; }

        [DataMember]
        public bool IsRedLightOn { get; set; }

        [DataMember]
        public bool IsYellowLightOn { get; set; }
    }
}
