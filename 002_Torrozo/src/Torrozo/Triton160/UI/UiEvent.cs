/*
 * Buffers controller and host events in a queue sized 300 and, once started, hands them to OnEvent
 * subscribers from a one-second periodic job.
 */
using System;
using Torrozo.Core.Util;
using Torrozo.Core.RT.Event;

namespace Torrozo.Triton160.UI
{
    public class UiEvent
    {
        PeriodicJob _fireJob;
        FixSizeQueue<EventItem> _queue = new FixSizeQueue<EventItem>(300);
        public event Action<EventItem> OnEvent; 

        public UiEvent()
        {
        }

        public void Start()
        {
            if (this._fireJob != null) return;
            // Calls after the first are ignored, so only one job drains the queue.
            this._fireJob = new PeriodicJob(1000, this.FireEvent, "UIEvent", true, true);
        }

        public void Stop()
        {
            if (this._fireJob != null) this._fireJob.Stop();
        }

        private bool FireEvent()
        {
            EventItem ev;
            // With no subscriber nothing is dequeued, so events wait for a later tick.
            if (OnEvent != null)
            {
                while (_queue.TryDequeue(out ev))
                {
                    OnEvent(ev);
                }
            }
            return true;
        }

        public void Event(EventItem ev)
        {
            Core.RT.Log.LOG.Info(ev.Description, false);
            _queue.Enqueue(ev);
        }

        public void Event(string message, EventLevel level = EventLevel.Info)
        {
            Core.RT.Log.LOG.Info(message, false);
            // Host-side messages get Id 0, type HOST and the local time.
            _queue.Enqueue(new EventItem() { OccuringTime = DateTime.Now, Description = message, Id = 0, Level = level, Type = EventType.HOST });
        }
    }
}
