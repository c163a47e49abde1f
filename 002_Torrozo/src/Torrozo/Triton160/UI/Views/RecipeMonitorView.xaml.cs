/*
 * Hosts the recipe monitor: it creates its own RecipeMonitorViewModel as data context and switches
 * that model's timer on once at construction, so the timer keeps running whether or not the view
 * is shown.
 */
using System.Windows;
using System.Windows.Controls;
using Torrozo.Core.Util;
using Triton160.UI.ViewModel;

namespace Torrozo.Triton160.UI.Views
{
    /// <summary>
    /// RecipeMonitorView.xaml 
    /// </summary>
    public partial class RecipeMonitorView : UserControl
    {
        public RecipeMonitorView()
        {
            InitializeComponent();
            DataContext = new Torrozo.Triton160.UI.ViewModel.RecipeMonitorViewModel();
            (DataContext as Torrozo.Core.UI.MVVM.TimerViewModelBase).EnableTimer(true);
            IsVisibleChanged += RecipeMonitorView_IsVisibleChanged;
        }

        private void RecipeMonitorView_IsVisibleChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
        {
        }

    }
}
