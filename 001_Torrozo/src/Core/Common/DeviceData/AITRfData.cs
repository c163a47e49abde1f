using System.ComponentModel;
using System.Runtime.Serialization;

namespace Torrozo.Core.Common.DeviceData
{
    /// <summary>
    /// The RF generator and its match, published as "Device.System.Rf". Powers are in W, match
    /// positions 0 to 100; MatchMode is an AITRfMatchMode value.
    /// </summary>
    [DataContract]
    public class AITRfData : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        [DataMember]
        public string DeviceName { get; set; }

        [DataMember]
        public bool IsRfOn { get; set; }

        [DataMember]
        public int MatchMode { get; set; }

        [DataMember]
        public double MatchPositionC1SetPoint { get; set; }

        [DataMember]
        public double MatchPositionC2SetPoint { get; set; }

        [DataMember]
        public double PowerSetPoint { get; set; }

        /// <summary>
        /// The highest power set point.
        /// </summary>
        [DataMember]
        public double ScalePower { get; set; }

        public void InvokePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
