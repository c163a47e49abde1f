using System;
using System.Collections.Generic;
using System.Linq;
using Torrozo.Core.RT.DataCenter;
using Torrozo.Core.RT.DataCollection;
using Torrozo.Core.Util;
using Torrozo.Triton160.Common;

namespace Torrozo.Triton160.RT.DataCenter
{
    /// <summary>
    /// Samples every device value, the DATA keys "System.Io&lt;Class&gt;.&lt;Name&gt;.&lt;Property&gt;", once a
    /// second into the day's DataPump table, where the data log and the UI's charts read them by key.
    /// </summary>
    public class RtDataCollectionCallback : IDataCollectionCallback
    {
        public string Module
        {
            get { return ModuleName.DataPump.ToString(); }
        }

        public int Period
        {
            get { return 1000; }
        }

        /// <summary>
        /// Read at each sample, so devices that publish later are sampled too.
        /// </summary>
        public IEnumerable<string> GetKeys()
        {
            return Singleton<DataManager>.Instance.GetKeys().Where(key => key.StartsWith("System.Io", StringComparison.Ordinal));
        }
    }
}
