/*
 * Stand-in for the outside library DataAnalysisControl (DataAnalysisControl.Core.CONTEXT), with
 * only the members this project calls; own code written from the callers (DataChartingView.xaml.cs).
 */
namespace DataAnalysisControl.Core
{
    /// <summary>
    /// Holds the data context the host hands to the data-analysis view.
    /// </summary>
    public static class CONTEXT
    {
        internal static object Context { get; private set; }

        public static void SetContext(object context)
        {
            Context = context;
        }
    }
}
