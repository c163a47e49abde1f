/*
 * Code-behind for the leak check screen. It owns a LeakCheckViewModel and turns that model's timer
 * on or off with the view's visibility. It also asks the model to refresh the leak check result
 * each time the screen appears. Text boxes can filter typed input to digits and dots.
 */
using Torrozo.Core.UI.MVVM;
using Torrozo.Triton160.UI.ViewModel;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Input;

namespace Torrozo.Triton160.UI.Views
{
    /// <summary>
    /// LeakCheckView.xaml 的交互逻辑
    /// </summary>
    public partial class LeakCheckView : UserControl
    {
        public LeakCheckView()
        {
            InitializeComponent();
            DataContext = new LeakCheckViewModel();
            IsVisibleChanged += LeakCheckView_IsVisibleChanged;
        }

        private void LeakCheckView_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            (DataContext as TimerViewModelBase).EnableTimer(IsVisible);
            // Here the timer is re-enabled before the result refresh, the reverse of the order
            // used on the hardware screen.
            if (IsVisible)
                (DataContext as LeakCheckViewModel).UpdateLeakCheckResult();
        }
         
        #region 输入文件框检查
        private void OnPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = !IsTextAllowed(e.Text);
        }

        private static bool IsTextAllowed(string text)
        {
            System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex("[^0-9.]+");
            return !regex.IsMatch(text);
        }

        #endregion
    }
}
