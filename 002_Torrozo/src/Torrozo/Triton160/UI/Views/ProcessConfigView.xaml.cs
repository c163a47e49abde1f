/*
 * Code-behind for the process settings screen. It creates a ProcessConfigViewModel as the data
 * context and ties that model's timer to the view's visibility, so the timer is off while the
 * screen is hidden. Typed text can be filtered to digits and dots.
 */
using Torrozo.Core.UI.MVVM;
using Torrozo.Triton160.UI.ViewModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace Torrozo.Triton160.UI.Views
{
    /// <summary>
    /// ProcessConfigView.xaml 的交互逻辑
    /// </summary>
    public partial class ProcessConfigView : UserControl
    {
        public ProcessConfigView()
        {
            InitializeComponent();
            DataContext = new ProcessConfigViewModel();
            IsVisibleChanged += ProcessConfigView_IsVisibleChanged;
        }

        private void ProcessConfigView_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            (DataContext as TimerViewModelBase).EnableTimer(IsVisible);
        }

        #region 输入文件框检查
        private void OnPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Setting Handled cancels the input, so a rejected character never reaches the text
            // box.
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
