/*
 * Contract through which the UI reads live data keys, configuration values, logged events and run
 * history from RT; values come back as object, alone or inside Dictionary<string, object>.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using Torrozo.Core.RT.Event;
using Torrozo.Core.UI.ControlDataContext;

namespace Torrozo.Triton160.Common.Interface
{
    /// <summary>
    /// Live values, settings, logged events and history of RT.
    /// </summary>
    [ServiceContract]
    public interface IQueryDataService
    {
        [OperationContract]
        Dictionary<string, object> PollData(IEnumerable<string> keys);

        [OperationContract]
        string GetConfigFileContent(string fileName);

        [OperationContract]
        Dictionary<string, object> PollConfig(IEnumerable<string> keys);

        /// <summary>
        /// Returned alone as object, a List&lt;string&gt; such as the value of "RecipeList" travels
        /// under StringListResolver's own name and arrives as List&lt;string&gt;.
        /// </summary>
        [OperationContract]
        object GetData(string key);

        [OperationContract]
        object GetConfig(string key);

        [OperationContract]
        List<EventItem> QueryDBEvent(DateTime from, DateTime to, int maxRows);

        [OperationContract]
        Dictionary<string, object> PollHardwareConfig(IEnumerable<string> keys);

        [OperationContract]
        List<string> GetHistoryRecipeList(DateTime from, DateTime to);

        [OperationContract]
        List<DataLogItem> GetHistoryDataLogList(DateTime from, DateTime to, string recipeName, string lot);

        [OperationContract]
        List<HistoryDataItem> GetHistoryData(IEnumerable<string> keys, string recipeRunGuid);

        [OperationContract]
        List<LeakCheckResultItem> GetHistoryLeakCheck();
    }
}
