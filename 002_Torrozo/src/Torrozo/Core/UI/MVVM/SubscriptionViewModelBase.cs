using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Torrozo.Core.Util;
using Torrozo.Core.Utilities;

namespace Torrozo.Core.UI.MVVM
{
    /// <summary>
    /// A timer view model whose [Subscription] properties are filled from the live data: each poll
    /// asks PollDataFunction for all their keys (module.key), hands the answer to
    /// InvokeBeforeUpdateProperty, then sets each property whose key is in the answer. A null
    /// answer (RT not reached) changes nothing. The function properties are the hooks the derived
    /// view models connect to RT.
    /// </summary>
    public class SubscriptionViewModelBase : TimerViewModelBase
    {
        private readonly List<KeyValuePair<string, PropertyInfo>> _subscriptions = new List<KeyValuePair<string, PropertyInfo>>();

        [IgnorePropertyChange]
        public Func<IEnumerable<string>, Dictionary<string, object>> PollDataFunction { get; set; }

        [IgnorePropertyChange]
        public Action<string[]> InvokeFunction { get; set; }

        [IgnorePropertyChange]
        public Action<string, string> DeviceFunction { get; set; }

        [IgnorePropertyChange]
        public Action<string[]> DeviceControlFunction { get; set; }

        public SubscriptionViewModelBase(string vmName)
            : base(vmName)
        {
            foreach (PropertyInfo property in GetType().GetProperties())
            {
                SubscriptionAttribute subscription = (SubscriptionAttribute)Attribute.GetCustomAttribute(property, typeof(SubscriptionAttribute));
                if (subscription != null)
                    _subscriptions.Add(new KeyValuePair<string, PropertyInfo>(subscription.Key, property));
            }
        }

        protected override void Poll()
        {
            Dictionary<string, object> data = PollDataFunction(_subscriptions.Select(s => s.Key).Distinct().ToList());
            if (data == null)
                return;

            InvokeBeforeUpdateProperty(data);

            foreach (KeyValuePair<string, PropertyInfo> subscription in _subscriptions)
            {
                if (data.ContainsKey(subscription.Key))
                    subscription.Value.SetValue(this, data[subscription.Key], null);
            }
        }

        /// <summary>
        /// Runs before each update of the subscribed properties, with the polled data.
        /// </summary>
        protected virtual void InvokeBeforeUpdateProperty(Dictionary<string, object> data)
        {
        }

        /// <summary>
        /// Raises PropertyChanged for every public property, [IgnorePropertyChange] ones included.
        /// </summary>
        public void InvokeAllPropertyChanged()
        {
            foreach (PropertyInfo property in GetType().GetProperties())
            {
                InvokePropertyChanged(property.Name);
            }
        }
    }
}
