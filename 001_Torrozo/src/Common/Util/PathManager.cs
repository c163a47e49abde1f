using System;
using System.IO;

namespace Torrozo.Common.Util
{
    public static class PathManager
    {
        /// <summary>
        /// The Config folder beside the running program, with a trailing separator.
        /// </summary>
        public static string GetCfgDir()
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config") + Path.DirectorySeparatorChar;
        }
    }
}
