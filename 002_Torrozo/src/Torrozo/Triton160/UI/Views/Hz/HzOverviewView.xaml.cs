/*
 * Overview screen whose manual controls are limited by the user's permission and whose power input
 * is checked as it is typed. On load, read-only users get the monitor table and manual group
 * disabled, and the view model learns whether full control is allowed. The view model timer runs
 * only while the view is visible.
 */
using Torrozo.Core.Account;
using Torrozo.Core.UI.MVVM;
using Torrozo.Core.Util;

using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Text.RegularExpressions;
using Triton160.UI.ViewModel;

namespace Torrozo.Triton160.UI.Views.Hz
{
    /// <summary>
    /// OverviewView.xaml 的交互逻辑
    /// </summary>
    public partial class HzOverviewView : UserControl
    {
        private OverviewViewModel _vm;

        public HzOverviewView()
        {
            InitializeComponent();

            _vm = new OverviewViewModel();
            this.DataContext = _vm;
            this.IsVisibleChanged += OverviewView_IsVisibleChanged;

            this.Loaded += OverviewView_Loaded;
        }

        void OverviewView_Loaded(object sender, RoutedEventArgs e)
        {
            OverviewViewModel vm = this.DataContext as OverviewViewModel;

            // The name is assigned just before the permission lookup on this view.
            this.Name = "overview";
            ViewPermission permission = this.GetPermission();
            // Only ReadOnly disables controls, while Full and any other value leave them enabled.
            // IsFullControlPermission is true for Full alone.
            switch (permission)
            {
                case ViewPermission.Full:
                    break;
                case ViewPermission.ReadOnly:
                    gridMonitorTable.IsEnabled = false;
                    groupManualOperation.IsEnabled = false;
                    break;
                default:
                    break;
            }
            vm.IsFullControlPermission = permission == ViewPermission.Full;
        }

        void OverviewView_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            (this.DataContext as TimerViewModelBase).EnableTimer((bool)e.NewValue);
        }

        /// <summary>
        /// 限制文本框的输入
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Typed text holding anything but digits or a dot is rejected, so minus signs and
            // letters never reach the box.
            e.Handled = !IsTextAllowed(e.Text);
        }

        private void InputTextBoxPower_TextChanged(object sender, TextChangedEventArgs e)
        {
            Double result = 0;
            bool valid = true;

            // Red marks text that does not parse or lies outside 0 to Rf.ScalePower. With a scale
            // of 300, "350" and "1.2.3" turn red and "150" stays black.
            if (!Double.TryParse((sender as TextBox).Text, out result))
                valid = false;
            else if (result < 0 || result > _vm.Rf.ScalePower)
                valid = false;

            (sender as TextBox).Foreground = valid ? Brushes.Black : Brushes.Red;
        }


        private static bool IsTextAllowed(string text)
        {
            Regex regex = new Regex("[^0-9.]+");
            return !regex.IsMatch(text);
        }
    }
}
