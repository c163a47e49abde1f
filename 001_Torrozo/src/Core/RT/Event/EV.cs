using System;
using System.Collections.Generic;
using Torrozo.Core.Util;

namespace Torrozo.Core.RT.Event
{
    /// <summary>
    /// Posting events. eventId of PostMessage is any event enum (EventEnum, Triton160EventEnum)
    /// whose member name is defined in the event definition files.
    /// </summary>
    public static class EV
    {
        public static void PostMessage<T>(string module, T eventId, params object[] args) where T : struct
        {
            Singleton<EventManager>.Instance.PostMessage(module, eventId, args);
        }

        /// <summary>
        /// A message box in the UI: title and message.
        /// </summary>
        public static void PostPopDialogMessage(EventLevel level, string title, string message)
        {
            Singleton<EventManager>.Instance.PostPopDialogMessage(level, title, message);
        }

        public static void PostSoundMessage(string text)
        {
            Singleton<EventManager>.Instance.PostSoundMessage(text);
        }

        /// <summary>
        /// A warning of the log with the text message and the number eventId.
        /// </summary>
        public static void PostWarningLog(string module, string message, int eventId)
        {
            Singleton<EventManager>.Instance.PostWarningLog(module, message, eventId);
        }

        public static void Notify(string eventName, Dictionary<string, string> dvid)
        {
            Singleton<EventManager>.Instance.Notify(eventName, dvid);
        }

        public static void Subscribe(EventItem definition)
        {
            Singleton<EventManager>.Instance.Subscribe(definition);
        }

        public static List<EventItem> GetAlarmEvent()
        {
            return Singleton<EventManager>.Instance.GetAlarmEvent();
        }

        public static void ClearAlarmEvent()
        {
            Singleton<EventManager>.Instance.ClearAlarmEvent();
        }

        public static List<EventItem> QueryDBEvent(DateTime from, DateTime to, int maxRows)
        {
            return Singleton<EventManager>.Instance.QueryDBEvent(from, to, maxRows);
        }
    }
}
