/*
 * User control for one gas line that exposes valve data, MFC data and a command as dependency
 * properties, so they can be bound from XAML. Changing any of them marks the control for
 * re-rendering.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Torrozo.Core.Common.DeviceData;

namespace Torrozo.Triton160.UI.Views.Control
{
    public partial class GasLineView : UserControl
    {
        /// <summary>
        /// CLR wrapper over ValveDataProperty. When unset, it returns the default AITValveData
        /// created once at registration and shared by every GasLineView that has no value of its
        /// own.
        /// </summary>
        public AITValveData ValveData
        {
            get { return (AITValveData)GetValue(ValveDataProperty); }
            set { SetValue(ValveDataProperty, value); }
        }

        /// <summary>
        /// MFCData follows the same pattern, and its shared default is a single AITMfcData
        /// instance.
        /// </summary>
        public AITMfcData MFCData
        {
            get { return (AITMfcData)GetValue(MFCDataProperty); }
            set { SetValue(MFCDataProperty, value); }
        }

        /// <summary>
        /// Command has no default, so it reads null until one is bound or set.
        /// </summary>
        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }



        /// <summary>
        /// Identifies the <see cref="ValveData"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ValveDataProperty =
            DependencyProperty.Register("ValveData",
                                         typeof(AITValveData),
                                         typeof(GasLineView),
                new FrameworkPropertyMetadata(new AITValveData(),
                FrameworkPropertyMetadataOptions.AffectsRender));


        /// <summary>
        /// Identifies the <see cref="MFCData"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty MFCDataProperty =
            DependencyProperty.Register("MFCData",
                                         typeof(AITMfcData),
                                         typeof(GasLineView),
                new FrameworkPropertyMetadata(new AITMfcData(),
                FrameworkPropertyMetadataOptions.AffectsRender));


        /// <summary>
        /// Identifies the <see cref="Command"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty CommandProperty =
    DependencyProperty.Register("Command",
                                 typeof(ICommand),
                                 typeof(GasLineView),
        new FrameworkPropertyMetadata(null,
        FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Only loads the XAML, and the properties take their values from bindings or defaults.
        /// </summary>
        public GasLineView()
        {
            InitializeComponent();
        }
    }
}
