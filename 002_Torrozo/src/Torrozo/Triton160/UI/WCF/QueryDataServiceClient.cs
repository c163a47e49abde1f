/*
 * Client proxy for the controller's query service. Each call passes its arguments unchanged to the
 * remote method through the wrapper's Invoke and returns what the service answered. Callers use it
 * for live values, configuration, logged events and history, selected by key, time range, recipe
 * run or lot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torrozo.Core.UI.ControlDataContext;
using Torrozo.Triton160.Common.Interface;
using Torrozo.Core.WCF;
using Torrozo.Core.RT.Event;
using Torrozo.Triton160.Common;

namespace Torrozo.Triton160.UI.WCF
{
    public class QueryDataServiceClient : ServiceClientWrapper<IQueryDataService>, IQueryDataService
    {
        public QueryDataServiceClient() :
            base("Client_IQueryDataService", "QueryDataService")
        {
        }

        #region IQueryDataService Members

        public Dictionary<string, object> PollData(IEnumerable<string> keys)
        {
            // Every method follows this pattern: the result starts null and the delegate run by
            // Invoke captures the service's answer, so null is returned whenever the delegate does
            // not assign it.
            Dictionary<string, object> result = null;
            Invoke(svc => { result = svc.PollData(keys); });
            return result;
        }

        public string GetConfigFileContent(string fileName)
        {
            string result = null;
            Invoke(svc => { result = svc.GetConfigFileContent(fileName); });
            return result;
        }

        public Dictionary<string, object> PollConfig(IEnumerable<string> keys)
        {
            Dictionary<string, object> result = null;
            Invoke(svc => { result = svc.PollConfig(keys); });
            return result;
        }
        public object GetData(string key)
        {
            object result = null;
            Invoke(svc => { result = svc.GetData(key); });
            return result;
        }
        /// <summary>
        /// Triton160UiSystem.Initialize polls this with System_Language and treats null as the
        /// controller not being ready yet.
        /// </summary>
        public object GetConfig(string key)
        {
            object result = null;
            Invoke(svc => { result = svc.GetConfig(key); });
            return result;
        }

        public List<EventItem> QueryDBEvent(DateTime from, DateTime to, int maxRows)
        {
            List<EventItem> result = null;
            Invoke(svc => { result = svc.QueryDBEvent(from, to, maxRows); });
            return result;
        }

        public Dictionary<string, object> PollHardwareConfig(IEnumerable<string> keys)
        {
            Dictionary<string, object> result = null;
            Invoke(svc => { result = svc.PollHardwareConfig(keys); });
            return result;
        }

        public List<string> GetHistoryRecipeList(DateTime from, DateTime to)
        {
            List<string> result = null;
            Invoke(svc => { result = svc.GetHistoryRecipeList(from, to); });
            return result;
        }

        public List<DataLogItem> GetHistoryDataLogList(DateTime from, DateTime to, string recipeName, string lot)
        {
            List<DataLogItem> result = null;
            Invoke(svc => { result = svc.GetHistoryDataLogList(from, to, recipeName, lot); });
            return result;
        }

        /// <summary>
        /// Rows are selected by the keys together with one recipe run identifier string.
        /// </summary>
        public List<HistoryDataItem> GetHistoryData(IEnumerable<string> keys, string recipeRunGuid)
        {
            List<HistoryDataItem> result = null;
            Invoke(svc => { result = svc.GetHistoryData(keys, recipeRunGuid); });
            return result;
        }

        public List<LeakCheckResultItem> GetHistoryLeakCheck()
        {
            List<LeakCheckResultItem> result = null;
            Invoke(svc => { result = svc.GetHistoryLeakCheck(); });
            return result;
        }

        #endregion
    }
}
