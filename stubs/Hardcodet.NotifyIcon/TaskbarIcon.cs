/*
 * Stand-in for the outside library Hardcodet NotifyIcon for WPF
 * (Hardcodet.Wpf.TaskbarNotification.TaskbarIcon), with only the members this project calls; own
 * code written from the callers (CommonView.xaml.cs). It puts no icon in the tray: the balloon is
 * shown in a WPF Popup at the bottom-right of the work area.
 */
using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;

namespace Hardcodet.Wpf.TaskbarNotification
{
    /// <summary>
    /// Shows a custom balloon element near the bottom-right corner of the screen.
    /// </summary>
    public class TaskbarIcon
    {
        private Popup _popup;
        private DispatcherTimer _timer;

        /// <summary>
        /// Shows balloon with the given animation and closes it after timeout milliseconds (a null
        /// timeout leaves it open). Call it on the UI thread. A balloon still shown by an earlier
        /// call is taken over from that call's popup.
        /// </summary>
        public void ShowCustomBalloon(UIElement balloon, PopupAnimation animation, int? timeout)
        {
            CloseBalloon();
            var owner = LogicalTreeHelper.GetParent(balloon) as Popup;
            if (owner != null)
            {
                owner.IsOpen = false;
                owner.Child = null;
            }

            balloon.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            var area = SystemParameters.WorkArea;
            _popup = new Popup
            {
                Child = balloon,
                AllowsTransparency = true,
                PopupAnimation = animation,
                Placement = PlacementMode.AbsolutePoint,
                HorizontalOffset = area.Right - balloon.DesiredSize.Width,
                VerticalOffset = area.Bottom - balloon.DesiredSize.Height,
                StaysOpen = true,
            };
            _popup.IsOpen = true;

            if (timeout.HasValue)
            {
                _timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(timeout.Value) };
                _timer.Tick += (s, e) => CloseBalloon();
                _timer.Start();
            }
        }

        private void CloseBalloon()
        {
            if (_timer != null)
            {
                _timer.Stop();
                _timer = null;
            }
            if (_popup != null)
            {
                _popup.IsOpen = false;
                _popup.Child = null;
                _popup = null;
            }
        }
    }
}
