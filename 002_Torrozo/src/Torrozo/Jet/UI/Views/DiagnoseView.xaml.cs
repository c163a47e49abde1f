/*
 * Code-behind for the diagnose screen, with a DiagnoseViewModel as its DataContext. Visibility
 * changes start and stop that view model's timer, and each time the view becomes visible the
 * leak-check result is refreshed. A preview-input filter keeps text boxes to digits and dots.
 */
using Torrozo.Core.UI.MVVM;
using Torrozo.Triton160.UI.ViewModel;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Torrozo.Jet.UI.Views
{
    /// <summary>
    /// Interaction logic for DiagnoseView.xaml
    /// </summary>
    public partial class DiagnoseView : UserControl
    {

        public DiagnoseView()
        {
            InitializeComponent();
            DataContext = new DiagnoseViewModel();
            IsVisibleChanged += DiagnoseView_IsVisibleChanged;
        }

        /// <summary>
        /// Enables the timer while the view is shown and disables it while hidden. The same event
        /// also fires when the view appears, and that is when UpdateLeakCheckResult runs.
        /// </summary>
        private void DiagnoseView_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            (this.DataContext as TimerViewModelBase).EnableTimer(this.IsVisible);
            if (this.IsVisible)
                (this.DataContext as DiagnoseViewModel).UpdateLeakCheckResult();
        }

        private void OnPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Marking the event handled cancels the keystroke. Input such as "3.5" gets through,
            // while "-" or "a" is dropped.
            e.Handled = !IsTextAllowed(e.Text);
        }

        private static bool IsTextAllowed(string text)
        {
            // The pattern matches any run of characters other than 0-9 and '.'. Text is allowed
            // only when no such run is found.
            var regex = new Regex("[^0-9.]+");
            return !regex.IsMatch(text);
        }
    }
}
