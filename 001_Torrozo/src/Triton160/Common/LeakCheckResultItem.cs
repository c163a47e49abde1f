/*
 * One leak-check result as sent to the UI; status and mode are carried as plain strings.
 */
using System;
using System.Runtime.Serialization;

namespace Torrozo.Triton160.Common
{
    /// <summary>
    /// One stored leak-check result; LeakCheckTime is in minutes.
    /// </summary>
    [DataContract]
    public class LeakCheckResultItem
    {
        [DataMember]
        public string Id { get; set; }

        [DataMember]
        public DateTime Date { get; set; }

        /// <summary>
        /// A string here, so no enum check is made when it is sent.
        /// </summary>
        [DataMember]
        public string LeakCheckStatus { get; set; }

        [DataMember]
        public double LeakRate { get; set; }

        [DataMember]
        public int StartPressure { get; set; }

        [DataMember]
        public int StopPressure { get; set; }

        [DataMember]
        public string LeakCheckMode { get; set; }

        [DataMember]
        public int LeakCheckTime { get; set; }
    }
}
