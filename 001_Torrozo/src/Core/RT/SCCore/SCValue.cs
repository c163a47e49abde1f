using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;

namespace Torrozo.Core.RT.SCCore
{
    /// <summary>
    /// The UI's copy of settings, grouped in sections. The key of a setting is the section
    /// property name, "_", and the item property name, e.g. "GasLineConfig_Gas1Name".
    /// </summary>
    public class SCValue
    {
        private List<string> _keys = new List<string>();

        public SCValue()
        {
            GasLineConfig = new GasLineConfig();
            PressureControlConfig = new PressureControlConfig();
            BarcodeConfig = new BarcodeConfig();
            RfConfig = new RfConfig();
        }

        public GasLineConfig GasLineConfig { get; private set; }

        public PressureControlConfig PressureControlConfig { get; private set; }

        public BarcodeConfig BarcodeConfig { get; private set; }

        public RfConfig RfConfig { get; private set; }

        /// <summary>
        /// Limits the keys GetKeys returns to these.
        /// </summary>
        public void SetKeys(List<string> keys)
        {
            _keys = new List<string>(keys);
        }

        /// <summary>
        /// Selects the key of every item of every section.
        /// </summary>
        public void RetrieveAll()
        {
            List<string> keys = new List<string>();
            foreach (PropertyInfo section in GetType().GetProperties())
            {
                foreach (PropertyInfo item in section.PropertyType.GetProperties())
                    keys.Add(section.Name + "_" + item.Name);
            }
            _keys = keys;
        }

        public IEnumerable<string> GetKeys()
        {
            return _keys;
        }

        /// <summary>
        /// Copies polled values into the sections, converted to each item's type. A null
        /// dictionary (RT not reachable), a null value or a key naming no item changes nothing.
        /// </summary>
        public void Update(Dictionary<string, object> values)
        {
            if (values == null)
                return;

            foreach (KeyValuePair<string, object> pair in values)
            {
                string[] names = pair.Key.Split(new[] { '_' }, 2);
                PropertyInfo section = GetType().GetProperty(names[0]);
                if (section == null || names.Length < 2 || pair.Value == null)
                    continue;
                PropertyInfo item = section.PropertyType.GetProperty(names[1]);
                if (item == null)
                    continue;
                item.SetValue(section.GetValue(this, null), Convert.ChangeType(pair.Value, item.PropertyType, CultureInfo.InvariantCulture), null);
            }
        }
    }
}
