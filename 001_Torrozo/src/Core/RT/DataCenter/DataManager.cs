using System;
using System.Collections.Generic;

namespace Torrozo.Core.RT.DataCenter
{
    /// <summary>
    /// The live values of the program, each read through the getter registered under its key
    /// at the moment it is polled.
    /// </summary>
    public class DataManager
    {
        private readonly object _lock = new object();
        private readonly Dictionary<string, Func<object>> _getters = new Dictionary<string, Func<object>>();

        /// <summary>
        /// Nothing to load: the entities and devices subscribe their values as they start.
        /// </summary>
        public void Initialize()
        {
        }

        /// <summary>
        /// A later getter for the same key replaces the earlier one.
        /// </summary>
        public void Subscribe(string key, Func<object> getter)
        {
            lock (_lock)
            {
                _getters[key] = getter;
            }
        }

        /// <summary>
        /// The current value of key, or null when nothing is subscribed under it.
        /// </summary>
        public object Poll(string key)
        {
            Func<object> getter;
            lock (_lock)
            {
                _getters.TryGetValue(key, out getter);
            }
            return getter == null ? null : getter();
        }

        /// <summary>
        /// The keys subscribed so far.
        /// </summary>
        public List<string> GetKeys()
        {
            lock (_lock)
            {
                return new List<string>(_getters.Keys);
            }
        }

        public Dictionary<string, object> PollData(IEnumerable<string> keys)
        {
            Dictionary<string, object> values = new Dictionary<string, object>();
            foreach (string key in keys)
                values[key] = Poll(key);
            return values;
        }
    }
}
