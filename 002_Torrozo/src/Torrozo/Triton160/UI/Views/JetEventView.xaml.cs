/*
 * Code-behind for the event screen. It creates a JetEventViewModel as the data context and enables
 * that model's timer only while the view is visible, disabling it when the view is hidden.
 */
using System.Windows;
using System.Windows.Controls;
using Torrozo.Core.UI.MVVM;
using Triton160.UI.ViewModel;
namespace Torrozo.Triton160.UI.Views
{
    /// <summary>
    /// JetEventView.xaml 的交互逻辑
    /// </summary>
    public partial class JetEventView : UserControl
    {
        public JetEventView()
        {
            InitializeComponent();
            DataContext = new JetEventViewModel();
            IsVisibleChanged +=JetEventView_IsVisibleChanged;
        }

        private void JetEventView_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            (DataContext as TimerViewModelBase).EnableTimer(IsVisible);
        }
    }
}
