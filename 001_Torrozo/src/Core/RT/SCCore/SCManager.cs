using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using Torrozo.Common.Util;
using Torrozo.Core.RT.Log;

namespace Torrozo.Core.RT.SCCore
{
    /// <summary>
    /// Holds the system settings of Config/SCConfig.xml. Each Item there has a Name, a Type (Int,
    /// Double, Bool or String) and a Value; a changed value is written back to the file at once.
    /// </summary>
    public class SCManager
    {
        private readonly object _lock = new object();
        private readonly string _fileName = PathManager.GetCfgDir() + "SCConfig.xml";
        private XmlDocument _dom = new XmlDocument();
        private Dictionary<string, object> _values = new Dictionary<string, object>();

        /// <summary>
        /// Loads every item with its typed value; false when the file is missing or a value does
        /// not fit its type (the reason is logged).
        /// </summary>
        public bool Initialize()
        {
            try
            {
                XmlDocument dom = new XmlDocument();
                dom.Load(_fileName);
                Dictionary<string, object> values = new Dictionary<string, object>();
                foreach (XmlElement item in dom.SelectNodes("/SCConfig/Item"))
                {
                    values[item.GetAttribute("Name")] = Convert.ChangeType(item.GetAttribute("Value"), ItemType(item.GetAttribute("Type")), CultureInfo.InvariantCulture);
                }
                lock (_lock)
                {
                    _dom = dom;
                    _values = values;
                }
                return true;
            }
            catch (Exception ex)
            {
                LOG.Write(ex, "SC file " + _fileName);
                return false;
            }
        }

        public void Terminate()
        {
        }

        /// <summary>
        /// The typed value (a boxed int, double, bool or string), or null for an unknown name.
        /// </summary>
        public object GetItemValue(string name)
        {
            lock (_lock)
            {
                object value;
                return _values.TryGetValue(name, out value) ? value : null;
            }
        }

        /// <summary>
        /// Converts value (a string from the UI, or any convertible value) to the item's type,
        /// keeps it and saves the file. An unknown name or a value that does not convert throws.
        /// </summary>
        public void SetItemValue(string name, object value)
        {
            lock (_lock)
            {
                if (!_values.ContainsKey(name))
                    throw new KeyNotFoundException("No setting " + name);

                object typed = Convert.ChangeType(value, _values[name].GetType(), CultureInfo.InvariantCulture);
                XmlElement item = (XmlElement)_dom.SelectSingleNode(string.Format("/SCConfig/Item[@Name='{0}']", name));
                item.SetAttribute("Value", Convert.ToString(typed, CultureInfo.InvariantCulture));
                _dom.Save(_fileName);
                _values[name] = typed;
            }
            LOG.Write(string.Format("SC {0} set to {1}", name, value));
        }

        private static Type ItemType(string typeName)
        {
            switch (typeName)
            {
                case "Int":
                    return typeof(int);
                case "Double":
                    return typeof(double);
                case "Bool":
                    return typeof(bool);
                case "String":
                    return typeof(string);
                default:
                    throw new FormatException("Unknown setting type " + typeName);
            }
        }
    }
}
