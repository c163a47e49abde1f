using System;
using System.Globalization;
using Torrozo.Core.Util;

namespace Torrozo.Core.RT.SCCore
{
    /// <summary>
    /// A live view of one setting: Value reads the current value on every access, so a later
    /// SetItemValue shows through objects taken earlier.
    /// </summary>
    public class SCItem<T>
    {
        private readonly string _name;

        public SCItem(string name)
        {
            _name = name;
        }

        public T Value
        {
            get { return (T)Convert.ChangeType(Singleton<SCManager>.Instance.GetItemValue(_name), typeof(T), CultureInfo.InvariantCulture); }
        }
    }
}
