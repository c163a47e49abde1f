/*
 * What the data-analysis view (DataAnalysisControl, given it by DataChartingView through
 * CONTEXT.SetContext) reads this tool's history through: the data keys of the system
 * configuration, the runs of a time range and the logged values of one run, from RT's query
 * service (null when RT does not answer).
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torrozo.Core.UI.ControlDataContext;
using Torrozo.Core.Util;
using Torrozo.Triton160.Common;
using Torrozo.Triton160.UI;
using Torrozo.Triton160.UI.Config;

namespace Triton160.UI.ViewModel
{
    internal class JetDataAnalysisContext
    {
        /// <summary>
        /// The logged data keys (dbName) of the system configuration's DataElements.
        /// </summary>
        public List<string> GetDataKeys()
        {
            return Singleton<SystemConfigManager>.Instance.GetMonitorDataList().Select(d => d.Item1).ToList();
        }

        /// <summary>
        /// The recipe runs between from and to, of any recipe and lot.
        /// </summary>
        public List<DataLogItem> GetDataLogList(DateTime from, DateTime to)
        {
            return Singleton<Triton160UiSystem>.Instance.WCF.Query.GetHistoryDataLogList(from, to, "", "");
        }

        public List<HistoryDataItem> GetData(IEnumerable<string> keys, string recipeRunGuid)
        {
            return Singleton<Triton160UiSystem>.Instance.WCF.Query.GetHistoryData(keys, recipeRunGuid);
        }
    }
}
