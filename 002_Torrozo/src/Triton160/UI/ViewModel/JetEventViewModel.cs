/*
 * The event history screen: the events RT keeps in its event table ("EventData", RT's
 * Config/SqlUpdate.sql) from the start of BeginDate to the end of EndDate, newest first, at most
 * MaxRows of them. They are read again on each tick while the view is shown.
 */
using System;
using System.Collections.Generic;
using Torrozo.Core.RT.Event;
using Torrozo.Core.UI.MVVM;
using Torrozo.Core.Util;
using Torrozo.Core.Utilities;
using Torrozo.Triton160.UI;

namespace Triton160.UI.ViewModel
{
    internal class JetEventViewModel : TimerViewModelBase
    {
        /// <summary>
        /// The most events one query brings.
        /// </summary>
        private const int MaxRows = 1000;

        public JetEventViewModel()
            : base("JetEventViewModel")
        {
            BeginDate = DateTime.Today;
            EndDate = DateTime.Today;
        }

        [IgnorePropertyChange]
        public DateTime BeginDate { get; set; }

        [IgnorePropertyChange]
        public DateTime EndDate { get; set; }

        /// <summary>
        /// The events found, newest first; null until RT first answers.
        /// </summary>
        public List<EventItem> Events { get; private set; }

        protected override void Poll()
        {
            UpdateEvents();
        }

        /// <summary>
        /// Reads the events of the chosen days through the query service. The list is replaced
        /// only when the answer differs in count or newest event, so the grid keeps its selection
        /// between ticks; no answer keeps the list.
        /// </summary>
        public void UpdateEvents()
        {
            List<EventItem> events = Singleton<Triton160UiSystem>.Instance.WCF.Query.QueryDBEvent(BeginDate.Date, EndDate.Date.AddDays(1), MaxRows);
            if (events != null && (Events == null || events.Count != Events.Count
                || (events.Count > 0 && events[0].OccuringTime != Events[0].OccuringTime)))
                Events = events;
        }
    }
}
