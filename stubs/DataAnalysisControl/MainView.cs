/*
 * Stand-in for the outside library DataAnalysisControl (DataAnalysisControl.MainView), with only
 * the members this project calls; own code written from the callers (DataChartingView.xaml.cs).
 * It draws no charts: it shows a line saying what it is and the current culture. Keep this
 * namespace free of other names: RecipeEditorViewModel.cs imports it beside the framework's.
 */
using System.Windows;
using System.Windows.Controls;

namespace DataAnalysisControl
{
    /// <summary>
    /// The data-analysis view, a plain text here.
    /// </summary>
    public class MainView : UserControl
    {
        private readonly TextBlock _text;

        public MainView()
        {
            _text = new TextBlock
            {
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
            };
            Content = _text;
            UpdateCultureResource(System.Globalization.CultureInfo.CurrentUICulture.Name);
        }

        /// <summary>
        /// Switches the view to the given culture name (e.g. "en-US", "zh-CN").
        /// </summary>
        public void UpdateCultureResource(string culture)
        {
            _text.Text = string.Format("Data analysis (stand-in) - culture: {0}", culture);
        }
    }
}
