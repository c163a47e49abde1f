/*
 * Builds a tower of four lamps in code and colours them from the bound AITSignalTowerData.
 * ShowLights runs once in the constructor and again whenever SignalTowerData is set to a different
 * object, so a change inside the same object repaints nothing until a new object is set. Clicks
 * are passed on to whatever callback is set at that moment.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Torrozo.Core.Common.DeviceData;

namespace Torrozo.Core.UI.Control
{
    /// <summary>
    /// A small signal tower: red, yellow, green and blue lamps from the top, lit as SignalTowerData
    /// says (all dark while it is null). A click on the tower runs BuzzingWarningConfigCallback.
    /// </summary>
    public class SignalTowerControl : UserControl
    {
        /// <summary>
        /// The change callback only repaints; it keeps no copy of the data.
        /// </summary>
        public static readonly DependencyProperty SignalTowerDataProperty = DependencyProperty.Register(
            "SignalTowerData", typeof(AITSignalTowerData), typeof(SignalTowerControl),
            new PropertyMetadata(null, (d, e) => ((SignalTowerControl)d).ShowLights()));

        /// <summary>
        /// Each lamp is its own ellipse from Lamp, so the fill set on one leaves the others as they
        /// are.
        /// </summary>
        private readonly Ellipse _red = Lamp();
        private readonly Ellipse _yellow = Lamp();
        private readonly Ellipse _green = Lamp();
        private readonly Ellipse _blue = Lamp();

        public SignalTowerControl()
        {
            // A transparent background, unlike a null one, makes the gaps between lamps
            // hit-testable, so a click anywhere on the tower raises MouseLeftButtonUp.
            StackPanel tower = new StackPanel() { Background = Brushes.Transparent };
            tower.Children.Add(_red);
            tower.Children.Add(_yellow);
            tower.Children.Add(_green);
            tower.Children.Add(_blue);
            Content = tower;
            MouseLeftButtonUp += (sender, e) =>
            {
                // With no callback set, a click does nothing.
                if (BuzzingWarningConfigCallback != null)
                    BuzzingWarningConfigCallback();
            };
            // Paints every lamp dark before any data is bound.
            ShowLights();
        }

        public AITSignalTowerData SignalTowerData
        {
            get { return (AITSignalTowerData)GetValue(SignalTowerDataProperty); }
            set { SetValue(SignalTowerDataProperty, value); }
        }

        public Action BuzzingWarningConfigCallback { get; set; }

        private void ShowLights()
        {
            AITSignalTowerData data = SignalTowerData;
            // A null data object and a false flag both give dim grey.
            _red.Fill = data != null && data.IsRedLightOn ? Brushes.Red : Brushes.DimGray;
            _yellow.Fill = data != null && data.IsYellowLightOn ? Brushes.Yellow : Brushes.DimGray;
            _green.Fill = data != null && data.IsGreenLightOn ? Brushes.Lime : Brushes.DimGray;
            _blue.Fill = data != null && data.IsBlueLightOn ? Brushes.DodgerBlue : Brushes.DimGray;
        }

        private static Ellipse Lamp()
        {
            return new Ellipse() { Width = 14, Height = 14, Margin = new Thickness(1), Stroke = Brushes.Gray };
        }
    }
}
