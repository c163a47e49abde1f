/*
 * Sets the shared context of DataAnalysisControl to a new JetDataAnalysisContext when the view is
 * created. It also subscribes to the UI system's CultureChanged event, so that MainView reloads
 * its culture resources whenever the language changes.
 */
using System.Windows.Controls;

namespace Torrozo.Jet.UI.Views
{
    /// <summary>
    /// DataChartingView.xaml 的交互逻辑
    /// </summary>
    public partial class DataChartingView : UserControl
    {
        private string _culture;
        /// <summary>
        /// Initializes a new instance of the DataChartingView class.
        /// </summary>
        public DataChartingView()
        {
            InitializeComponent();
            DataAnalysisControl.Core.CONTEXT.SetContext(new global::Triton160.UI.ViewModel.JetDataAnalysisContext());
            Torrozo.Core.Util.Singleton<Torrozo.Triton160.UI.Triton160UiSystem>.Instance.CultureChanged += CultureChanged;
        }

        /// <summary>
        /// Runs when the singleton UI system raises CultureChanged and receives the new culture
        /// name. It forwards that name to MainView so its texts switch language.
        /// </summary>
        private void CultureChanged(string culture)
        {
            _culture = culture;
            MainView.UpdateCultureResource(culture);
        }
    }

}
