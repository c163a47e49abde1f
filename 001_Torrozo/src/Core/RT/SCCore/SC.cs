/*
 * Static shortcuts to the SCManager singleton: GetSC and GetValue convert the stored value to T on
 * each read, while GetItemValue and SetItemValue pass the boxed value through.
 */
using Torrozo.Core.Util;

namespace Torrozo.Core.RT.SCCore
{
    /// <summary>
    /// The system settings, read and written by name (e.g. "System_VentTime").
    /// </summary>
    public static class SC
    {
        public static SCItem<T> GetSC<T>(string name)
        {
            return new SCItem<T>(name);
        }

        public static T GetValue<T>(string name)
        {
            // An unknown name reads as null, which cannot convert to a value type such as int.
            return GetSC<T>(name).Value;
        }

        public static object GetItemValue(string name)
        {
            return Singleton<SCManager>.Instance.GetItemValue(name);
        }

        public static void SetItemValue(string name, object value)
        {
            Singleton<SCManager>.Instance.SetItemValue(name, value);
        }
    }
}
