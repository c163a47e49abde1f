/*
 * View model of the top status bar. It shows the machine state, the EMO and main contactor
 * signals, the host communication and control states, the logged-in user, the logo and the
 * version. Device and state values arrive through properties marked with Subscription attributes.
 * Before each update, InvokeBeforeUpdateProperty reads the language, simulator and FA settings
 * from the server on the UI thread. The language buttons only write System_Language to the server,
 * and the culture actually switches on the next update, when the new value is read back. The
 * buzzer and reset actions are sent as operations through the WCF invoker.
 */
using Torrozo.Core.Common.DeviceData;
using Torrozo.Core.RT.Log;
using Torrozo.Core.UI.MVVM;
using Torrozo.Core.Util;
using Torrozo.Triton160.Common;
using Torrozo.Triton160.UI;
using Torrozo.Triton160.UI.Config;
using Torrozo.Triton160.UI.ViewModel;
using Torrozo.Triton160.UI.Views;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace Triton160.UI.ViewModel
{
    internal class TopViewModel : UIViewModelBase
    {
        #region Properties

        /// <summary>
        /// 1 means English and 2 means Chinese. It starts at 0, so both language buttons stay
        /// enabled until the first update reads the setting.
        /// </summary>
        public int _language;

        /// <summary>
        /// Refreshed from System_EnableFa on each update. It controls whether the host status area
        /// is visible.
        /// </summary>
        private bool _isFaEnable = false;

        public string SoftwareVersion { get; set; }

        /// <summary>
        /// EMO断电按钮状态
        /// </summary>
        [Subscription(TritonDevice.EmoSystem, "Device.System")]
        public AITEmoData EmoState { get; set; }

        /// <summary>
        /// 系统状态:初始、运行等
        /// </summary>
        [Subscription(StateData.CurrentModuleState, "PM")]
        public int PMState { get; set; }


        /// <summary>
        /// 告警灯状态
        /// </summary>
        [Subscription(TritonDevice.SignalTower, "Device.System")]
        public AITSignalTowerData SignalTower { get; set; }

        /// <summary>
        /// 获取当前系统状态
        /// </summary>
        public string SystemStatus
        {
            // Casts the subscribed integer to the PMState enum and uses its name. A number with no
            // named member shows as digits.
            get { return ((PMState) PMState).ToString(); }
        }

        /// <summary>
        /// 根据是否是模拟模式来设置Topview背景
        /// </summary>
        public string TopViewBackground
        {
            // _simulatorMode is refreshed on each update, which gives a gold bar in simulator
            // mode.
            get { return _simulatorMode ? "Goldenrod" : "Transparent"; }
        }

        /// <summary>
        /// 主接触器状态
        /// </summary>
        public SolidColorBrush MainContactorColor
        {
            get
            {
                // Before the first EMO data arrives, EmoState is null and the indicator stays
                // gray.
                return EmoState != null && EmoState.MainContactorSignal
                    ? Brushes.Lime
                    : Brushes.Gray;
            }
        }

        /// <summary>
        /// EMO按钮状态
        /// </summary>
        public SolidColorBrush EmoStopColor
        {
            get
            {
                return EmoState != null && EmoState.StopButtonSignal
                    ? Brushes.Lime
                    : Brushes.Gray;
            }
        }

        /// <summary>
        /// Top界面当前USER
        /// </summary>
        public string User
        {
            get
            {
                // With no user in the session, both User and Role show an empty string.
                return Globals.Session["CurrentUser"] == null
                    ? ""
                    : (Globals.Session["CurrentUser"] as Torrozo.Core.Account.Account).AccountId;
            }
        }

        /// <summary>
        /// Top界面当前Role
        /// </summary>
        public string Role
        {
            get
            {
                return Globals.Session["CurrentUser"] == null
                    ? ""
                    : (Globals.Session["CurrentUser"] as Torrozo.Core.Account.Account).Role;
            }
        }

        public bool EnableEnButton
        {
            // The button for the language already active is disabled. With _language 1 (English),
            // only the Chinese button is enabled.
            get { return _language != 1; }
        }

        public bool EnableCnButton
        {
            get { return _language != 2; }
        }

        public string LogoSource
        {
            get
            {
                // An empty or missing logo setting falls back to LogoEmpty.png. The name is
                // combined into a pack path inside the Core assembly's Resources/Main folder.
                var logoFile = Singleton<SystemConfigManager>.Instance.GetTopviewLogoFile();
                if (string.IsNullOrEmpty(logoFile))
                    logoFile = "LogoEmpty.png";

                return "/Core;component/Resources/Main/" + logoFile;
            }
        }

        #endregion

        public ICommand SwitchOffBuzzerCommand { get; private set; }

        public ICommand SwitchLanguageCommand { get; private set; }

        public FACommunicationState FACommunicationState
        {
            get
            {
                // An empty status means Disabled. Any other text must be an exact member name of
                // FACommunicationState, or Enum.Parse throws.
                return string.IsNullOrEmpty(HostCommunicationStatus)
                    ? FACommunicationState.Disabled
                    : (FACommunicationState)Enum.Parse(typeof(FACommunicationState), HostCommunicationStatus);
            }
        }

        public FAControlState FAControlState
        {
            get
            {
                // An empty status means Unknown. Other text is parsed by name in the same way.
                return string.IsNullOrEmpty(HostControlStatus)
                    ? FAControlState.Unknown
                    : (FAControlState)Enum.Parse(typeof(FAControlState), HostControlStatus);
            }
        }

        public bool IsEnableEnableButton
        {
            // The enable button is offered only while communication is disabled.
            get { return FACommunicationState == FACommunicationState.Disabled; }
        }

        [Subscription("System.ControlStatus", 0, "")]
        public string HostControlStatus { get; set; }

        [Subscription("System.CommunicationStatus", 0, "")]
        public string HostCommunicationStatus { get; set; }

        public string HostControlStatusBackground
        {
            get
            {
                // Colour appears only while communicating. For example, EnabledCommunicating with
                // OnlineRemote gives "Green", an offline or unknown state gives "Transparent", and
                // any other control state gives "Orange".
                if (FACommunicationState == FACommunicationState.Disabled)
                    return "Transparent";
                else if (FACommunicationState == FACommunicationState.EnabledCommunicating)
                {
                    switch (FAControlState) //active: Online Local/Online Remote, pass
                    {
                        case FAControlState.OnlineLocal:
                        case FAControlState.OnlineRemote:
                            return "Green";
                        case FAControlState.Unknown:
                        case FAControlState.EquipmentOffline:
                        case FAControlState.HostOffline:
                            return "Transparent";
                        default:
                            return "Orange";
                    }
                }
                else
                    return "Transparent";
            }
        }

        public string HostStatusBackground
        {
            get
            {
                // States other than these two, such as one still connecting, fall through to
                // "Orange".
                switch (FACommunicationState)
                {
                    case FACommunicationState.EnabledCommunicating:
                        return "Green";
                    case FACommunicationState.Disabled:
                        return "Transparent";
                }

                return "Orange";
            }
        }

        public Visibility VisibleHostStatus
        {
            get
            {
                // Hidden, not Collapsed, so the layout keeps its space when FA is off.
                return _isFaEnable ? Visibility.Visible : Visibility.Hidden;
            }
        }

        public string SystemStatusBackground
        {
            get { return GetUnitStatusBackground(SystemStatus); }
        }

        public string GetUnitStatusBackground(string status)
        {
            // Trimming and lower-casing let " Error " match "error". A null status skips this step
            // and gets the default "Green".
            if (status != null) status = status.Trim().ToLower();
            switch (status)
            {
                case "error":
                    return "red";
                case "idle":
                    return "Transparent";
                case "init":
                    return "Orange";
                default:
                    return "Green";
            }
        }

        /// <summary>
        /// Refreshed on each update from System_IsSimulatorMode and read by TopViewBackground.
        /// </summary>
        private bool _simulatorMode = false;


        public TopViewModel() : base("TopViewModel")
        {
            SwitchOffBuzzerCommand = new DelegateCommand<object>(OnSwitchOffBuzzer);
            SwitchLanguageCommand = new DelegateCommand<object>(OnSwitchLanguage);
            // Takes the version of the assembly that contains this class.
            SoftwareVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            InvokePropertyChanged("SoftwareVersion");
        }


        public void Reset()
        {
            // Asks the server to run its ReSet operation, with no arguments.
            Singleton<Triton160UiSystem>.Instance.WCF.Invoker.DoOperation(TritonOperation.ReSet.ToString());
        }

        private void OnSwitchOffBuzzer(object param)
        {
            // Sends a device command naming the signal tower and its Reset operation, which is
            // what turns the buzzer off.
            Singleton<Triton160UiSystem>.Instance.WCF.Invoker.DoOperation(
                TritonOperation.DeviceCmd.ToString(),
                new object[]
                {
                    TritonDevice.SignalTower.ToString(),
                    Torrozo.Core.Common.DeviceData.AITSignalTowerOperation.Reset.ToString()
                }
            );
        }

        private void OnSwitchLanguage(object param)
        {
            // "en" in any letter case becomes 1, and any other parameter becomes 2. A null
            // parameter throws at ToString.
            var value = param.ToString().ToLower() == "en" ? 1 : 2;
            // Only the server setting is written here. The culture changes when
            // InvokeBeforeUpdateProperty later reads System_Language back.
            Singleton<Triton160UiSystem>.Instance.WCF.Invoker.DoOperation(
                TritonOperation.SCCommand.ToString(),
                new object[] {"System_Language", value}
            );
        }

        protected override void InvokeBeforeUpdateProperty(Dictionary<string, object> data)
        {
            // Invoke runs synchronously on the UI thread, so the culture and flags are set before
            // the update that follows.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                // The unboxing cast needs the config value to be a boxed int. A value of 2 selects
                // zh-CN, and anything else selects en-US.
                var newLanguage = (int)Singleton<Triton160UiSystem>.Instance.WCF.Query.GetConfig("System_Language");
                // SetCulture is called only when the value differs from the cached one. This keeps
                // repeated updates from re-raising the culture change.
                if (newLanguage != _language)
                {
                    _language = newLanguage;
                    Singleton<Triton160UiSystem>.Instance.SetCulture(_language == 2 ? "zh-CN" : "en-US");
                }
                _simulatorMode = (bool)Singleton<Triton160UiSystem>.Instance.WCF.Query.GetConfig("System_IsSimulatorMode");
                _isFaEnable = (bool)Singleton<Triton160UiSystem>.Instance.WCF.Query.GetConfig("System_EnableFa");
            }));
        }
    }
}
