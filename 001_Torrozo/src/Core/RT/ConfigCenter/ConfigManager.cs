using System.Collections.Generic;
using System.IO;
using Torrozo.Common.Util;
using Torrozo.Core.RT.SCCore;

namespace Torrozo.Core.RT.ConfigCenter
{
    /// <summary>
    /// A read view for the UI over the settings (SC) and the files of the Config folder.
    /// </summary>
    public class ConfigManager
    {
        /// <summary>
        /// Nothing to load: values are read from SC and files when asked for.
        /// </summary>
        public void Initialize()
        {
        }

        /// <summary>
        /// The typed value of a setting, or null for an unknown key.
        /// </summary>
        public object Poll(string key)
        {
            return SC.GetItemValue(key);
        }

        public Dictionary<string, object> PollConfig(IEnumerable<string> keys)
        {
            Dictionary<string, object> values = new Dictionary<string, object>();
            foreach (string key in keys)
                values[key] = Poll(key);
            return values;
        }

        /// <summary>
        /// The text of fileName in the Config folder, e.g. "RecipeFormat.xml".
        /// </summary>
        public string GetFileContent(string fileName)
        {
            return File.ReadAllText(PathManager.GetCfgDir() + fileName);
        }
    }
}
