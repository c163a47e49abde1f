/*
 * Serves IQueryDataService over WCF by passing each call straight to the DATA and CONFIG pollers,
 * the EV event store, or the DataLogManager and LeakCheckResultManager singletons. It keeps no
 * state of its own, and results and exceptions come unchanged from those callees.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using Torrozo.Core.RT.ConfigCenter;
using Torrozo.Core.RT.DataCenter;
using Torrozo.Core.RT.Event;
using Torrozo.Core.UI.ControlDataContext;
using Torrozo.Core.Util;
using Torrozo.Triton160.Common;
using Torrozo.Triton160.Common.Interface;
using Torrozo.Triton160.RT.Module;

namespace Torrozo.Triton160.RT.WCF
{
    /// <summary>
    /// Single instance with Multiple concurrency means one object answers every client on several
    /// threads at once. Whatever these methods reach must therefore tolerate concurrent calls; the
    /// class itself has no fields.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class QueryDataService: IQueryDataService
    {
        public Dictionary<string, object> PollData(IEnumerable<string> keys)
        {
            return DATA.PollData(keys);
        }

        public string GetConfigFileContent(string fileName)
        {
            return CONFIG.GetFileContent(fileName);
        }

        public Dictionary<string, object> PollConfig(IEnumerable<string> keys)
        {
            return CONFIG.PollConfig(keys);
        }

        public object GetData(string key)
        {
            return DATA.Poll(key);
        }
        public object GetConfig(string key)
        {
            return CONFIG.Poll(key);
        }

        public List<EventItem> QueryDBEvent(DateTime from, DateTime to, int maxRows)
        {
            // maxRows passes through unchanged, so any row limit is applied by EV.QueryDBEvent.
            return EV.QueryDBEvent(from, to, maxRows);
        }

        public Dictionary<string, object> PollHardwareConfig(IEnumerable<string> keys)
        {
            // Uses the same CONFIG.PollConfig as PollConfig, so both return the same result for
            // the same keys.
            return CONFIG.PollConfig(keys);
        }

        public List<string> GetHistoryRecipeList(DateTime from, DateTime to)
        {
            // The time range passes unchanged to the DataLogManager singleton.
            return Singleton<DataLogManager>.Instance.GetHistoryRecipeList(from, to);
        }

        public List<DataLogItem> GetHistoryDataLogList(DateTime from, DateTime to, string recipeName, string lot)
        {
            return Singleton<DataLogManager>.Instance.GetHistoryDataLogList(from, to, recipeName, lot);
        }

        public List<HistoryDataItem> GetHistoryData(IEnumerable<string> keys, string recipeRunGuid)
        {
            return Singleton<DataLogManager>.Instance.GetHistoryData(keys, recipeRunGuid);
        }

        public List<LeakCheckResultItem> GetHistoryLeakCheck()
        {
            return Singleton<LeakCheckResultManager>.Instance.GetHistoryLeakCheck();
        }
    }
}
