/*
 * Code-behind for the hardware settings screen. It gives the view its own HardwareConfigViewModel
 * and asks that model to reload its configuration whenever the screen appears. It runs the model's
 * timer only while the screen is visible. Text boxes can route typed input through a filter that
 * accepts only digits and dots.
 */
using Torrozo.Core.RT.OperationCenter;
using Torrozo.Core.RT.SCCore;
using Torrozo.Core.UI.MVVM;
using Torrozo.Core.Util;
using Torrozo.Triton160.UI.ViewModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Torrozo.Triton160.UI.Views
{
    /// <summary>
    /// HardwareConfigView.xaml 的交互逻辑
    /// </summary>
    public partial class HardwareConfigView : UserControl
    {
        public HardwareConfigView()
        {
            InitializeComponent();
            DataContext = new HardwareConfigViewModel();
            IsVisibleChanged += HardwareConfigView_IsVisibleChanged;
        }

        private void HardwareConfigView_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (IsVisible)
                (DataContext as HardwareConfigViewModel).UpdateConfig();
            (DataContext as TimerViewModelBase).EnableTimer(IsVisible);
        }

        #region 输入文件框检查
        private void OnPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = !IsTextAllowed(e.Text);
        }

        private static bool IsTextAllowed(string text)
        {
            // Matches any run of characters other than digits and '.', so "12.5" passes while
            // "1e3" or "-" is rejected; an empty string also passes.
            System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex("[^0-9.]+");
            return !regex.IsMatch(text);
        }

        #endregion

    }
}
