/*
 * Calls action once for each value of enum T, in Enum.GetValues order.
 */
using System;

namespace Torrozo.Core.Util
{
    public static class EnumLoop<T>
    {
        public static void ForEach(Action<T> action)
        {
            foreach (T item in Enum.GetValues(typeof(T)))
                action(item);
        }
    }
}
