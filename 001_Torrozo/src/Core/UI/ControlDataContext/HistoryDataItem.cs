using System;
using System.Runtime.Serialization;

namespace Torrozo.Core.UI.ControlDataContext
{
    /// <summary>
    /// One logged value of a recipe run: the sample time, the data key (column) and the value
    /// (booleans as 1 or 0).
    /// </summary>
    [DataContract]
    public class HistoryDataItem
    {
        [DataMember]
        public DateTime dateTime;

        [DataMember]
        public string dbName;

        [DataMember]
        public float value;
    }
}
