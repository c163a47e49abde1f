using System.Collections;

namespace Torrozo.Core.Util
{
    /// <summary>
    /// Process-wide session values; a missing key reads as null.
    /// </summary>
    public static class Globals
    {
        public static readonly Hashtable Session = Hashtable.Synchronized(new Hashtable());
    }
}
