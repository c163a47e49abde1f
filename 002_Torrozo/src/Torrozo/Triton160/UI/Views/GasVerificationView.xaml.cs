/*
 * Hosts the gas verification screen; the constructor only builds the XAML layout and sets no data
 * context or handlers.
 */
using Torrozo.Core.UI.MVVM;
using System.Windows.Controls;
using Torrozo.Triton160.UI.ViewModel;
using System.Windows;

namespace Torrozo.Triton160.UI.Views
{
    /// <summary>
    /// GasVerificationView.xaml 的交互逻辑
    /// </summary>
    public partial class GasVerificationView : UserControl
    {
        public GasVerificationView()
        {
            InitializeComponent();
        }
    }
}
