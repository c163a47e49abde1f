using System;

namespace Torrozo.Core.Util
{
    /// <summary>
    /// Marks a view-model property that is filled from the polled data key, and names how RT
    /// publishes a value. The full key is module + "." + key, or key alone when module is empty.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class SubscriptionAttribute : Attribute
    {
        public enum FLAG
        {
            PubAlways = 0,
            PubOnChange = 1,
        }

        public SubscriptionAttribute(object key, string module)
            : this(key.ToString(), FLAG.PubAlways, module)
        {
        }

        public SubscriptionAttribute(string key, FLAG flag, string module)
        {
            Key = string.IsNullOrEmpty(module) ? key : module + "." + key;
        }

        public string Key { get; private set; }
    }
}
