using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Torrozo.Core.RT.Event
{
    /// <summary>
    /// One event as posted, sent to the UI and stored in the "EventData" table.
    /// </summary>
    [DataContract]
    public class EventItem
    {
        public EventItem()
        {
        }

        /// <summary>
        /// Declares an event by name, e.g. ("Event", "CarrierLoaded", "Event Carrier Loaded").
        /// </summary>
        public EventItem(string source, string eventEnum, string description)
        {
            Source = source;
            EventEnum = eventEnum;
            Description = description;
        }

        /// <summary>
        /// The number of the event id (0 for events without one).
        /// </summary>
        [DataMember]
        public int Id { get; set; }

        /// <summary>
        /// The name of the event id, e.g. "RecipeStart" or "LotFinished".
        /// </summary>
        [DataMember]
        public string EventEnum { get; set; }

        [DataMember]
        public EventType Type { get; set; }

        [DataMember]
        public EventLevel Level { get; set; }

        /// <summary>
        /// The module that posted the event.
        /// </summary>
        [DataMember]
        public string Source { get; set; }

        [DataMember]
        public DateTime OccuringTime { get; set; }

        /// <summary>
        /// The English text; a dialog's title.
        /// </summary>
        [DataMember]
        public string Description { get; set; }

        /// <summary>
        /// A dialog's message.
        /// </summary>
        [DataMember]
        public string Explaination { get; set; }

        [DataMember]
        public string GlobalDescription_en { get; set; }

        [DataMember]
        public string GlobalDescription_zh { get; set; }

        /// <summary>
        /// The data values sent with a host event.
        /// </summary>
        [DataMember]
        public Dictionary<string, string> dvid { get; set; }
    }
}
