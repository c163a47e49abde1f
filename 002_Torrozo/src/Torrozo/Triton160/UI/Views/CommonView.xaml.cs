/*
 * Header bar that turns live system events into on-screen feedback. On load it starts the view
 * model timer and subscribes to the system event source. Each event is routed by type to a colored
 * entry in the event combo box, a level-specific dialog, or a short balloon message, and every
 * handler does its UI work through the Dispatcher. Reset clears the event list and the view model
 * together, and log-off hands over to the UI system.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Torrozo.Core.RT.SCCore;
using Torrozo.Core.UI.MVVM;
using Torrozo.Core.Util;
using Torrozo.Core.Account;
using Torrozo.Core.WCF;
using Torrozo.Core.Common;
using Triton160.UI.ViewModel;
using Torrozo.Core.UI.Control;
using Torrozo.Core.RT.Event;
using Torrozo.Core.UI.Dialog;

namespace Torrozo.Triton160.UI.Views
{
    public partial class TopView : UserControl, Core.UI.View.Frame.ITopView
    {
        /// <summary>
        /// One balloon control is reused for every message, and each message overwrites its text
        /// before it is shown.
        /// </summary>
        MessageControl _balloonControl;
        Hardcodet.Wpf.TaskbarNotification.TaskbarIcon _notifyIcon;
        TopViewModel _vm;
        public TopView()
        {
            InitializeComponent();
            _vm = new TopViewModel();
            this.DataContext = _vm;
            _balloonControl = new MessageControl();

            this.Loaded += new RoutedEventHandler(TopView_Loaded);
            signalTower.BuzzingWarningConfigCallback = () => { };
        }

        /// <summary>
        /// Starts the view model timer, then attaches to the system event stream, so events raised
        /// before loading are never shown.
        /// </summary>
        void TopView_Loaded(object sender, RoutedEventArgs e)
        {
            (this.DataContext as Torrozo.Core.UI.MVVM.TimerViewModelBase).Start();
            Singleton<Triton160UiSystem>.Instance.EV.OnEvent += EV_OnEvent;
        }

        private void EV_OnEvent(EventItem item)
        {
            // AutoExit and SWAlarm events, and any type not listed, produce no output here.
            switch (item.Type)
            {
                case EventType.Log:
                    LogEvent(item);
                    break;
                case EventType.Dialog:
                    PopDialog(item);
                    break;
                case EventType.AutoExit:
                    break;
                case EventType.SWAlarm:
                    break;
                case EventType.Msg:
                    PopUIMessage(item);
                    break;
            }
        }

        private void PopUIMessage(EventItem item)
        {
            // Invoke runs synchronously, so the event source waits until the message is set and
            // the balloon is shown.
            this.Dispatcher.Invoke(new Action(() =>
            {
                _balloonControl.SetMessage(MessageType.Custom, item.Description);
                ShowNotifyIcon(2000);
            }));
        }

        private void ShowNotifyIcon(int time)
        {
            // The first call creates the tray icon and later calls reuse it; its custom balloon
            // slides in and closes after time milliseconds (2000 is two seconds).
            if (_notifyIcon == null) _notifyIcon = new Hardcodet.Wpf.TaskbarNotification.TaskbarIcon();
            _notifyIcon.ShowCustomBalloon(_balloonControl, System.Windows.Controls.Primitives.PopupAnimation.Slide, time);
        }

        private void PopDialog(EventItem item)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                // HighPriority uses the no-delay info box, and any other unlisted level opens no
                // dialog.
                switch (item.Level)
                {
                    case EventLevel.Error:
                        MessageBoxEx.ShowError(item.Description, item.Explaination);
                        break;
                    case EventLevel.Warning:
                        MessageBoxEx.ShowWarning(item.Description, item.Explaination);
                        break;
                    case EventLevel.Info:
                        MessageBoxEx.ShowInfo(item.Description, item.Explaination);
                        break;
                    case EventLevel.HighPriority:
                        MessageBoxEx.ShowInfoNoDelay(item.Description, item.Explaination);
                        break;
                }
            }));

        }

        private void LogEvent(EventItem item)
        {
            if (item.Type != EventType.Log)
                return;
            comboEvent.Dispatcher.Invoke(new Action(() =>
            {
                // Any culture other than en-US takes the Chinese text, and an empty localized text
                // falls back to Description. For example, time 14:03:07.250, Id 12 and the text
                // Pump on give "14:03:07.250 [0012]Pump on".
                string description = Singleton<Triton160UiSystem>.Instance.Culture == "en-US" ? item.GlobalDescription_en : item.GlobalDescription_zh;
                if (string.IsNullOrEmpty(description)) description = item.Description;
                string text = string.Format("{0} [{1}]{2}", item.OccuringTime.ToString("HH:mm:ss.fff"), item.Id.ToString("0000"), description);
                ComboBoxItem cbi = new ComboBoxItem() { Content = text, ToolTip = text };
                Brush brush = Brushes.White;
                switch (item.Level)
                {
                    case EventLevel.Error:
                        brush = Brushes.Pink;
                        break;
                    case EventLevel.Info:
                        brush = Brushes.LightBlue;
                        break;
                    case EventLevel.Warning:
                        brush = Brushes.Khaki;
                        break;
                    default:
                        brush = Brushes.Red;
                        break;
                }
                cbi.Background = brush;
                comboEvent.Items.Add(cbi);
                int MaxItems = 100;
                // The oldest entry is dropped as soon as the hundredth is added, so after each
                // call the list holds at most 99 entries.
                if (comboEvent.Items.Count == MaxItems)
                    comboEvent.Items.RemoveAt(0);
                // Selecting the newest entry keeps it visible in the closed box, and the box
                // background takes that entry's color.
                comboEvent.SelectedIndex = comboEvent.Items.Count - 1;
                comboEvent.Background = brush;
            }), null);
        }

        public void SetTitle(string title)
        {
            txtTitle.Text = title;
        }


        private void comboEvent_DropDownClosed(object sender, EventArgs e)
        {
            // After the user browses the list, the closed box goes back to showing the newest
            // entry.
            comboEvent.SelectedIndex = comboEvent.Items.Count - 1;
        }

        private void btnReset_Click(object sender, RoutedEventArgs e)
        {
            // The UI list is cleared before the view model reset, and the background returns to
            // the Info color.
            comboEvent.Background = Brushes.LightBlue;
            comboEvent.Items.Clear();
            _vm.Reset();
        }

        private void btnLogoff_Click(object sender, RoutedEventArgs e)
        {
            Singleton<Triton160UiSystem>.Instance.Logoff();
        }
    }
}
