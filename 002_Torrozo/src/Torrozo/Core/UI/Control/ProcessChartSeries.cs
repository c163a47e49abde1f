using System.Windows;
using System.Windows.Media;
using Torrozo.Core.UI.MVVM;

namespace Torrozo.Core.UI.Control
{
    /// <summary>
    /// One line of a ProcessChartView: its column, colour and whether it is shown (the legend's
    /// check box sets Visibility).
    /// </summary>
    public class ProcessChartSeries : ViewModelBase
    {
        private Visibility _visibility = Visibility.Visible;

        public string Key { get; set; }

        public string DisplayName { get; set; }

        /// <summary>
        /// Drawn against the right (pressure) axis.
        /// </summary>
        public bool IsPressureAxis { get; set; }

        public Color Color { get; set; }

        public Visibility Visibility
        {
            get { return _visibility; }
            set
            {
                _visibility = value;
                InvokePropertyChanged("Visibility");
            }
        }
    }
}
