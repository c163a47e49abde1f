/*
 * The data context DataChartingView hands to the data-analysis view (DataAnalysisControl) through
 * CONTEXT.SetContext. The stand-in library reads nothing from it, so it has no members.
 */
namespace Triton160.UI.ViewModel
{
    internal class JetDataAnalysisContext
    {
    }
}
