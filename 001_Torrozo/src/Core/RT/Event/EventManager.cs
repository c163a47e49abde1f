using System;
using System.Collections.Generic;
using System.Data;
using System.Xml;
using Torrozo.Core.RT.DBCore;
using Torrozo.Core.RT.Log;
using Torrozo.Core.Util;

namespace Torrozo.Core.RT.Event
{
    /// <summary>
    /// Builds the events posted through EV from their definitions, stores them in the
    /// "EventData" table, keeps the list of warnings and alarms until it is cleared, and hands
    /// each event to FireEvent (and warnings and alarms of the log also to OnAlarmEvent).
    /// </summary>
    public class EventManager
    {
        private readonly object _lock = new object();
        private readonly Dictionary<string, EventItem> _definitions = new Dictionary<string, EventItem>();
        private readonly List<EventItem> _alarms = new List<EventItem>();
        private bool _saveToDb;
        private bool _writeLog;
        private bool _playSound;

        /// <summary>
        /// Warning and Alarm events posted to the log, right after FireEvent.
        /// </summary>
        public event Action<EventItem> OnAlarmEvent;

        /// <summary>
        /// Every event.
        /// </summary>
        public event Action<EventItem> FireEvent;

        /// <summary>
        /// Loads the event definitions of both files: /EventDefine/Event elements with Name (the
        /// enum member), Level, Description and Description_zh, whose {0}, {1}, … take the
        /// arguments posted after the module. saveToDb stores each event in the database,
        /// writeLog also writes it to the log file, and playSound lets PostSoundMessage reach
        /// the UI (otherwise its text is only logged).
        /// </summary>
        public void Initialize(string eventDefineFile, bool saveToDb, bool writeLog, bool playSound, string rtEventDefineFile)
        {
            _saveToDb = saveToDb;
            _writeLog = writeLog;
            _playSound = playSound;
            Load(eventDefineFile);
            Load(rtEventDefineFile);
        }

        public void Terminate()
        {
            OnAlarmEvent = null;
            FireEvent = null;
        }

        /// <summary>
        /// Adds or replaces the definition named definition.EventEnum.
        /// </summary>
        public void Subscribe(EventItem definition)
        {
            lock (_lock)
            {
                _definitions[definition.EventEnum] = definition;
            }
        }

        public void PostMessage<T>(string module, T eventId, object[] args) where T : struct
        {
            EventItem definition = GetDefinition(eventId.ToString());
            if (definition == null)
                return;

            Post(new EventItem
            {
                Id = Convert.ToInt32(eventId),
                EventEnum = eventId.ToString(),
                Type = EventType.Log,
                Level = definition.Level,
                Source = module,
                Description = Format(definition.Description, args),
                GlobalDescription_en = Format(definition.Description, args),
                GlobalDescription_zh = Format(definition.GlobalDescription_zh, args),
            });
        }

        public void PostWarningLog(string module, string message, int eventId)
        {
            Post(new EventItem { Id = eventId, EventEnum = "WarningLog", Type = EventType.Log, Level = EventLevel.Warning, Source = module, Description = message });
        }

        public void PostPopDialogMessage(EventLevel level, string title, string message)
        {
            Post(new EventItem { EventEnum = "PopDialog", Type = EventType.Dialog, Level = level, Description = title, Explaination = message });
        }

        public void PostSoundMessage(string text)
        {
            if (_playSound)
                Post(new EventItem { EventEnum = "Sound", Type = EventType.Msg, Level = EventLevel.Info, Description = text });
            else
                LOG.Write(text);
        }

        /// <summary>
        /// Raises the declared host event eventName with its data values.
        /// </summary>
        public void Notify(string eventName, Dictionary<string, string> dvid)
        {
            EventItem definition = GetDefinition(eventName);
            if (definition == null)
                return;

            // dvid is copied into a plain dictionary: callers pass subclasses (SerializableDictionary)
            // that the event service could not send to the UI.
            Post(new EventItem { Id = definition.Id, EventEnum = eventName, Type = EventType.HOST, Level = definition.Level, Source = definition.Source, Description = definition.Description, dvid = new Dictionary<string, string>(dvid) });
        }

        public List<EventItem> GetAlarmEvent()
        {
            lock (_lock)
            {
                return new List<EventItem>(_alarms);
            }
        }

        public void ClearAlarmEvent()
        {
            lock (_lock)
            {
                _alarms.Clear();
            }
        }

        /// <summary>
        /// The events of "EventData" from from up to (not including) to, newest first, at most
        /// maxRows of them; each row is read back as an event. Errors reach the caller.
        /// </summary>
        public List<EventItem> QueryDBEvent(DateTime from, DateTime to, int maxRows)
        {
            List<EventItem> list = new List<EventItem>();
            DataSet ds = DB.ExecuteDataset("SELECT * FROM \"EventData\" WHERE \"OccuringTime\" >= @p0 AND \"OccuringTime\" < @p1 ORDER BY \"OccuringTime\" DESC LIMIT @p2", from, to, maxRows);
            foreach (DataRow row in ds.Tables[0].Rows)
            {
                object type = Cell(row, "Type");
                object level = Cell(row, "Level");
                object time = Cell(row, "OccuringTime");
                list.Add(new EventItem
                {
                    Id = Convert.ToInt32(Cell(row, "Id")),
                    EventEnum = (string)Cell(row, "EventEnum"),
                    Type = type == null ? EventType.Log : (EventType)Enum.Parse(typeof(EventType), (string)type),
                    Level = level == null ? EventLevel.Info : (EventLevel)Enum.Parse(typeof(EventLevel), (string)level),
                    Source = (string)Cell(row, "Source"),
                    OccuringTime = time == null ? new DateTime() : (DateTime)time,
                    Description = (string)Cell(row, "Description"),
                    Explaination = (string)Cell(row, "Explaination"),
                    GlobalDescription_en = (string)Cell(row, "Description"),
                    GlobalDescription_zh = (string)Cell(row, "GlobalDescription_zh"),
                });
            }
            return list;
        }

        private void Load(string fileName)
        {
            XmlDocument dom = new XmlDocument();
            dom.Load(fileName);
            foreach (XmlElement node in dom.SelectNodes("/EventDefine/Event"))
            {
                Subscribe(new EventItem
                {
                    EventEnum = node.GetAttribute("Name"),
                    Level = (EventLevel)Enum.Parse(typeof(EventLevel), node.GetAttribute("Level")),
                    Description = node.GetAttribute("Description"),
                    GlobalDescription_zh = node.GetAttribute("Description_zh"),
                });
            }
        }

        private EventItem GetDefinition(string name)
        {
            EventItem definition;
            lock (_lock)
            {
                _definitions.TryGetValue(name, out definition);
            }
            if (definition == null)
                LOG.Error("Event " + name + " is not defined");
            return definition;
        }

        private void Post(EventItem item)
        {
            item.OccuringTime = DateTime.Now;
            if (_writeLog)
                LOG.Write(string.Format("Event {0} {1} {2}: {3} {4}", item.Level, item.Source, item.EventEnum, item.Description, item.Explaination));
            if (_saveToDb)
                Save(item);

            bool isAlarm = item.Type == EventType.Log && (item.Level == EventLevel.Warning || item.Level == EventLevel.Alarm);
            if (isAlarm)
            {
                lock (_lock)
                {
                    _alarms.Add(item);
                }
            }

            FireEvent?.Invoke(item);
            if (isAlarm)
                OnAlarmEvent?.Invoke(item);
        }

        /// <summary>
        /// A database error is logged, so the event still reaches its listeners.
        /// </summary>
        private static void Save(EventItem item)
        {
            try
            {
                Singleton<DatabaseManager>.Instance.ExecuteNonQuery(
                    "INSERT INTO \"EventData\" (\"OccuringTime\", \"Id\", \"EventEnum\", \"Type\", \"Level\", \"Source\", \"Description\", \"Explaination\", \"GlobalDescription_zh\") VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8)",
                    item.OccuringTime, item.Id, item.EventEnum, item.Type.ToString(), item.Level.ToString(), item.Source, item.Description, item.Explaination, item.GlobalDescription_zh);
            }
            catch (Exception ex)
            {
                LOG.Write(ex);
            }
        }

        /// <summary>
        /// Texts may name more arguments than a caller posts (DefaultWarning is posted with and
        /// without the module); the missing ones are empty.
        /// </summary>
        private static string Format(string text, object[] args)
        {
            object[] values = new object[Math.Max(args.Length, 8)];
            for (int i = 0; i < values.Length; i++)
                values[i] = i < args.Length ? args[i] : "";
            return string.Format(text, values);
        }

        private static object Cell(DataRow row, string column)
        {
            return row.Table.Columns.Contains(column) && !(row[column] is DBNull) ? row[column] : null;
        }
    }
}
