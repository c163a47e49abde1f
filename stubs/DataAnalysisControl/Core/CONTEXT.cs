/*
 * Stand-in for the outside library DataAnalysisControl (DataAnalysisControl.Core.CONTEXT), with
 * only the members this project calls; own code written from the callers (DataChartingView.xaml.cs)
 * and, for the context's members, from what the stand-in's MainView reads.
 */
using System;
using System.Collections;
using System.Data;

namespace DataAnalysisControl.Core
{
    /// <summary>
    /// What the data-analysis view reads from the host: the runs begun in a time range, and the
    /// sampled values of one of them as a table.
    /// </summary>
    public interface IDataAnalysisContext
    {
        IEnumerable GetRuns(DateTime from, DateTime to);

        DataTable GetData(object run);
    }

    /// <summary>
    /// Keeps the data context the host hands to the data-analysis view; MainView reads it.
    /// </summary>
    public static class CONTEXT
    {
        public static IDataAnalysisContext Context { get; private set; }

        public static void SetContext(IDataAnalysisContext context)
        {
            Context = context;
        }
    }
}
