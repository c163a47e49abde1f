/*
 * Forwards to the IOManager singleton, whose constructor loads the IO definition file, and returns
 * its list unchanged.
 */
using System;
using System.Collections.Generic;

namespace Torrozo.Core.RT.IOCore
{
    /// <summary>
    /// Short form of IOManager.Instance.
    /// </summary>
    public static class IO
    {
        public static List<Tuple<int, int, string>> GetIONameList(IOType type)
        {
            return IOManager.Instance.GetIONameList(type);
        }
    }
}
