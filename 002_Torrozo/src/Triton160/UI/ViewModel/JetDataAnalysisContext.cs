/*
 * The data context DataChartingView hands to the data-analysis view (DataAnalysisControl) through
 * CONTEXT.SetContext: the recipe runs begun in a time range and the sampled values of one run,
 * read from RT through the UI's query client as the data log (DataLogViewModel) reads them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using DataAnalysisControl.Core;
using Torrozo.Core.UI.ControlDataContext;
using Torrozo.Core.Util;
using Torrozo.Triton160.Common;
using Torrozo.Triton160.UI;
using Torrozo.Triton160.UI.ViewModel;

namespace Triton160.UI.ViewModel
{
    internal class JetDataAnalysisContext : IDataAnalysisContext
    {
        /// <summary>
        /// Gives the keys the data log reads (its data elements for the settings RT reports).
        /// </summary>
        private readonly DataLogViewModel _log = new DataLogViewModel();

        /// <summary>
        /// The runs (DataLogItem) of every recipe and lot begun from from to to, oldest first;
        /// null when RT does not answer.
        /// </summary>
        public IEnumerable GetRuns(DateTime from, DateTime to)
        {
            return Singleton<Triton160UiSystem>.Instance.WCF.Query.GetHistoryDataLogList(from, to, "", "");
        }

        /// <summary>
        /// The values logged for run (a DataLogItem), laid out as the data log's export: a row per
        /// sample time, the time in column "dateTime" and a column per key. No answer from RT
        /// leaves the table without rows.
        /// </summary>
        public DataTable GetData(object run)
        {
            List<string> keys = _log.GetDataElements().Keys.ToList();
            var table = new DataTable();
            table.Columns.Add("dateTime", typeof(DateTime));
            keys.ForEach(key => table.Columns.Add(key, typeof(float)));
            List<HistoryDataItem> data = Singleton<Triton160UiSystem>.Instance.WCF.Query.GetHistoryData(keys, ((DataLogItem)run).RecipeRunGuid);
            foreach (var sample in (data ?? new List<HistoryDataItem>()).GroupBy(x => x.dateTime))
            {
                DataRow row = table.Rows.Add(sample.Key);
                foreach (HistoryDataItem item in sample)
                    row[item.dbName] = item.value;
            }
            return table;
        }
    }
}
