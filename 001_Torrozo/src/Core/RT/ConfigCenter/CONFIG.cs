using System.Collections.Generic;
using Torrozo.Core.Util;

namespace Torrozo.Core.RT.ConfigCenter
{
    public static class CONFIG
    {
        public static object Poll(string key)
        {
            return Singleton<ConfigManager>.Instance.Poll(key);
        }

        public static Dictionary<string, object> PollConfig(IEnumerable<string> keys)
        {
            return Singleton<ConfigManager>.Instance.PollConfig(keys);
        }

        public static string GetFileContent(string fileName)
        {
            return Singleton<ConfigManager>.Instance.GetFileContent(fileName);
        }
    }
}
