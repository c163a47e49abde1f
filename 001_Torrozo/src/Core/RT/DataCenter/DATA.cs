using System;
using System.Collections.Generic;
using Torrozo.Core.Util;

namespace Torrozo.Core.RT.DataCenter
{
    /// <summary>
    /// Live values by key; a value subscribed as (module, name) has the key "module.name".
    /// </summary>
    public static class DATA
    {
        public static void Subscribe(string key, Func<object> getter)
        {
            Singleton<DataManager>.Instance.Subscribe(key, getter);
        }

        /// <summary>
        /// Values are read when polled, so both flags publish the same way here.
        /// </summary>
        public static void Subscribe(string key, Func<object> getter, SubscriptionAttribute.FLAG flag)
        {
            Singleton<DataManager>.Instance.Subscribe(key, getter);
        }

        public static void Subscribe(string module, string name, Func<object> getter)
        {
            Singleton<DataManager>.Instance.Subscribe(module + "." + name, getter);
        }

        public static object Poll(string key)
        {
            return Singleton<DataManager>.Instance.Poll(key);
        }

        public static object Poll(string module, string name)
        {
            return Singleton<DataManager>.Instance.Poll(module + "." + name);
        }

        public static Dictionary<string, object> PollData(IEnumerable<string> keys)
        {
            return Singleton<DataManager>.Instance.PollData(keys);
        }
    }
}
