/*
 * Stand-in for the outside library DataAnalysisControl (DataAnalysisControl.Core.CONTEXT), with
 * only the members this project calls; own code written from the callers (DataChartingView.xaml.cs).
 */
namespace DataAnalysisControl.Core
{
    /// <summary>
    /// Takes the data context the host hands to the data-analysis view; the stand-in view draws
    /// nothing, so nothing reads it.
    /// </summary>
    public static class CONTEXT
    {
        public static void SetContext(object context)
        {
        }
    }
}
