/*
 * Drives a diagnostics screen for a plasma module: it starts, aborts and reviews leak checks, and
 * it switches and tunes an RF generator and its matching network. Live module and device values
 * reach the properties marked with Subscription attributes, and read-only properties derive button
 * and visibility states from them. Each update pass runs InvokeBeforeUpdateProperty, which seeds
 * the editable RF setpoints from the first device snapshot and reloads the leak-check history when
 * a running check ends. Commands turn user input into positional string operations that are sent
 * through the WCF client singleton. Tuning steps are also stored as system configuration through
 * SetConfig.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torrozo.Core.UI.MVVM;
using Torrozo.Core.Util;
using Torrozo.Triton160.Common;
using Torrozo.Triton160.UI.Properties;
using Torrozo.Triton160.UI.Wcf;
using Torrozo.Core.Common.DeviceData;
using Torrozo.Core.Utilities;
using System.Windows.Input;
using System.Windows;

namespace Torrozo.Triton160.UI.ViewModel
{
    /// <summary>
    /// Most editable setpoints carry IgnorePropertyChange, so methods that change them raise
    /// InvokePropertyChanged by hand to refresh bound controls.
    /// </summary>
    internal class DiagnoseViewModel : UIViewModelBase
    {
        /// <summary>
        /// Sends a LeakCheck operation built from the current leak-check setpoints.
        /// </summary>
        public ICommand LeakCheckCommand { get; private set; }
        /// <summary>
        /// Asks for confirmation, then sends a module-wide Abort.
        /// </summary>
        public ICommand AbortCommand { get; private set; }
        /// <summary>
        /// Deletes the selected history row after confirmation, then reloads the list.
        /// </summary>
        public ICommand DeleteCommand { get; private set; }
        /// <summary>
        /// The single RF command; the string parameter selects the action, and CanDoRfOperation
        /// enables or disables each button by that same string.
        /// </summary>
        public ICommand RfCommand { get; private set; }

        /// <summary>
        /// Leak-check history rows, replaced as a whole by UpdateLeakCheckResult rather than edited
        /// in place.
        /// </summary>
        public List<LeakCheckResultItem> LeakCheckResultList { get; set; }

        /// <summary>
        /// Mode flag of the PM module, bound through its Subscription attribute; the manual-mode
        /// and leak-check-enable flags below are computed from it.
        /// </summary>
        [Subscription(StateData.IsAutoMode, "PM")]
        public bool IsAutoMode { get; set; }

        public bool IsManualMode
        {
            get
            {
                return !IsAutoMode;
            }
        }

        public bool IsEnableLeakCheck
        {
            get
            {
                // Both conditions must hold: the module is in manual mode and its state equals
                // PMState.Idle; any other state, including a running check, disables starting a
                // new one.
                return !IsAutoMode && (PMStatus == (int)PMState.Idle);
            }
        }

        [IgnorePropertyChange]
        public string LeakCheckModeSetPoint { get; set; }

        public bool IsEnableGasLine
        {
            get
            {
                // Compares enum names as strings, so the gas-line checkboxes are active only when
                // the mode setpoint holds exactly the Pump_Vent name; with the constructor default
                // RecipeSetValue they start disabled.
                return LeakCheckModeSetPoint == LeakCheckMode.Pump_Vent.ToString();
            }
        }

        /// <summary>
        /// Passed through as typed text to the leak-check operation; the constructor sets it to
        /// "3".
        /// </summary>
        [IgnorePropertyChange]
        public string LeakCheckPumpDownTimeSetPoint { get; set; }

        [IgnorePropertyChange]
        public string LeakCheckTimeSetPoint { get; set; }

        /// <summary>
        /// The five gas-line flags are sent as the last five leak-check arguments, in order 1 to 5;
        /// all start as true.
        /// </summary>
        [IgnorePropertyChange]
        public bool EnableGasLine1 { get; set; }

        [IgnorePropertyChange]
        public bool EnableGasLine2 { get; set; }

        [IgnorePropertyChange]
        public bool EnableGasLine3 { get; set; }

        [IgnorePropertyChange]
        public bool EnableGasLine4 { get; set; }

        [IgnorePropertyChange]
        public bool EnableGasLine5 { get; set; }

        public bool IsLeakCheck
        {
            get
            {
                // Feeds the falling-edge trigger in InvokeBeforeUpdateProperty, which detects the
                // end of a check.
                return PMStatus == (int)PMState.LeakCheck;
            }
        }

        [Subscription(TritonDevice.PressureMeterChamber, "Device.System")]
        public AITPressureMeterData ChamberPressure { get; set; }

        public string Status
        {
            get
            {
                // Casting an int to an enum never throws, so a state code with no PMState member
                // shows as its digits instead of a name.
                return ((PMState)PMStatus).ToString();
            }
        }

        public string Pressure
        {
            get
            {
                // F0 rounds the feedback to a whole number with no decimals, so a reading of 12.6
                // shows as "13" followed by the unit text; with no data yet the result is a bare
                // "0" without a unit.
                return ChamberPressure == null ? "0" : ChamberPressure.FeedBack.ToString("F0") + ChamberPressure.Unit;
            }
        }

        /// <summary>
        /// Live RF readings from the device subscription; the constructor gives it an empty
        /// instance so the getters below can read it before the first update.
        /// </summary>
        [Subscription(TritonDevice.Rf, "Device.System")]
        public AITRfData RfData { get; set; }

        /// <summary>
        /// User-edited RF setpoints, kept apart from RfData so incoming device updates do not
        /// overwrite what the operator is typing.
        /// </summary>
        [IgnorePropertyChange]
        public AITRfData RfDataSetPoint { get; set; }

        public bool IsRfPowerOn
        {
            get
            {
                return RfData.IsRfOn;
            }
        }

        public bool IsRfPowerOff
        {
            get
            {
                return !RfData.IsRfOn;
            }
        }

        public bool IsMatchManualMode
        {
            get
            {
                // Compares the device's integer match mode with the Manual member, so the two
                // match-mode flags are both false for any value that is neither Manual nor Auto.
                return RfData.MatchMode == (int)AITRfMatchMode.Manual;
            }
        }

        public bool IsMatchAutoMode
        {
            get
            {
                return RfData.MatchMode == (int)AITRfMatchMode.Auto;
            }
        }

        [Subscription(StateData.CurrentModuleState, "PM")]
        public int PMStatus { get; set; }

        [Subscription(StateData.LeakCheckElapseTime, "PM")]
        public string LeakCheckElapseTime { get; set; }

        /// <summary>
        /// Selected history row, used by DeleteLeakCheck; null means nothing is selected.
        /// </summary>
        [IgnorePropertyChange]
        public LeakCheckResultItem CurrentLeakCheckResultItem { get; set; }

        public DiagnoseViewModel() : base("DiagnoseViewModel")
        {
            // The three leak-check commands have no can-execute check here.
            LeakCheckCommand = new DelegateCommand<object>(LeakCheck);
            AbortCommand = new DelegateCommand<object>(AbortLeakCheck);
            DeleteCommand = new DelegateCommand<object>(DeleteLeakCheck);
            RfCommand = new DelegateCommand<string>(DoRfOperation, CanDoRfOperation);
            // The defaults below are written straight to properties marked IgnorePropertyChange,
            // so the notifications that follow are what make bound fields show them.
            LeakCheckModeSetPoint = LeakCheckMode.RecipeSetValue.ToString();
            LeakCheckPumpDownTimeSetPoint = "3";
            LeakCheckTimeSetPoint = "3";
            EnableGasLine1 = true;
            EnableGasLine2 = true;
            EnableGasLine3 = true;
            EnableGasLine4 = true;
            EnableGasLine5 = true;
            InvokePropertyChanged("LeakCheckModeSetPoint");
            InvokePropertyChanged("LeakCheckPumpDownTimeSetPoint");
            InvokePropertyChanged("LeakCheckTimeSetPoint");
            InvokePropertyChanged("EnableGasLine1");
            InvokePropertyChanged("EnableGasLine2");
            InvokePropertyChanged("EnableGasLine3");
            InvokePropertyChanged("EnableGasLine4");
            InvokePropertyChanged("EnableGasLine5");
            // Both RF objects start empty; RfDataSetPoint has no DeviceName yet, which lets
            // InvokeBeforeUpdateProperty copy the device setpoints once later.
            RfDataSetPoint = new AITRfData();
            RfData = new AITRfData();
        }

        /// <summary>
        /// Fetches the whole history through the Query channel of Triton160UiSystem and swaps the
        /// list in one step; it is reached through the UI dispatcher after a check ends and
        /// directly after a delete.
        /// </summary>
        public void UpdateLeakCheckResult()
        {
            LeakCheckResultList = Singleton<Triton160UiSystem>.Instance.WCF.Query.GetHistoryLeakCheck();
            InvokePropertyChanged("LeakCheckResultList");
        }

        /// <summary>
        /// Falling-edge trigger in the IEC 61131-3 sense: Q is true for the one update in which CLK
        /// drops from true to false.
        /// </summary>
        F_TRIG _trigLeakCheckFinished = new F_TRIG();

        /// <summary>
        /// Runs on each data refresh; the data dictionary is not read here, and the state checks
        /// use the property values current at the time of the call.
        /// </summary>
        protected override void InvokeBeforeUpdateProperty(Dictionary<string, object> data)
        {
            // Seeds the setpoint copy only once, the first time the device reports a name; after
            // that DeviceName is set, so later device updates no longer overwrite the operator's
            // edited C1, C2 and power values.
            if (RfData != null && string.IsNullOrEmpty(RfDataSetPoint.DeviceName) && !string.IsNullOrEmpty(RfData.DeviceName))
            {
                RfDataSetPoint.DeviceName = RfData.DeviceName;
                RfDataSetPoint.MatchPositionC1SetPoint = RfData.MatchPositionC1SetPoint;
                RfDataSetPoint.MatchPositionC2SetPoint = RfData.MatchPositionC2SetPoint;
                RfDataSetPoint.PowerSetPoint = RfData.PowerSetPoint;
                // The copied fields do not notify by themselves, so each one is raised on
                // RfDataSetPoint to refresh its bound control.
                RfDataSetPoint.InvokePropertyChanged("MatchPositionC1SetPoint");
                RfDataSetPoint.InvokePropertyChanged("MatchPositionC2SetPoint");
                RfDataSetPoint.InvokePropertyChanged("PowerSetPoint");
            }

            // Feeds the trigger on every pass; Q goes true on the single pass where IsLeakCheck
            // changes from true to false, i.e. the module has just left the LeakCheck state.
            _trigLeakCheckFinished.CLK = IsLeakCheck;
            if (_trigLeakCheckFinished.Q)
            {
                // The refresh replaces a bound list, so it is run on the WPF UI thread; Invoke
                // waits until the reload has finished before this method returns.
                System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    UpdateLeakCheckResult();
                }));
            }
        }

        /// <summary>
        /// Step buttons are enabled only when a full step fits: LowLow needs a value above 4 and
        /// HighHigh one below 96, so at 97 HighHigh is off while High stays on. Any other
        /// parameter, such as PowerOn or SetC1, is always enabled.
        /// </summary>
        private bool CanDoRfOperation(string param)
        {
            switch (param)
            {
                case "SetC1LowLow":
                    return RfDataSetPoint.MatchPositionC1SetPoint > 4;
                case "SetC1Low":
                    return RfDataSetPoint.MatchPositionC1SetPoint > 0;
                case "SetC1High":
                    return RfDataSetPoint.MatchPositionC1SetPoint < 100;
                case "SetC1HighHigh":
                    return RfDataSetPoint.MatchPositionC1SetPoint < 96;
                case "SetC2LowLow":
                    return RfDataSetPoint.MatchPositionC2SetPoint > 4;
                case "SetC2Low":
                    return RfDataSetPoint.MatchPositionC2SetPoint > 0;
                case "SetC2High":
                    return RfDataSetPoint.MatchPositionC2SetPoint < 100;
                case "SetC2HighHigh":
                    return RfDataSetPoint.MatchPositionC2SetPoint < 96;
                default:
                    return true;
            }
        }
        /// <summary>
        /// Each case sends a DeviceCmd to the Rf device with an operation name and one value
        /// string; an unrecognised parameter matches no case and does nothing.
        /// </summary>
        private void DoRfOperation(string param)
        {
            switch (param)
            {
                case "PowerOn":
                    Singleton<WcfClient>.Instance.InvokeService_DoOperation(TritonOperation.DeviceCmd.ToString(), TritonDevice.Rf.ToString(), AITRfOperation.EnableRf.ToString(), "true");
                    break;
                case "PowerOff":
                    Singleton<WcfClient>.Instance.InvokeService_DoOperation(TritonOperation.DeviceCmd.ToString(), TritonDevice.Rf.ToString(), AITRfOperation.EnableRf.ToString(), "false");
                    break;
                case "SetPower":
                    // Sends the typed power setpoint, not the value the device currently reports.
                    Singleton<WcfClient>.Instance.InvokeService_DoOperation(TritonOperation.DeviceCmd.ToString(), TritonDevice.Rf.ToString(), AITRfOperation.Power.ToString(), RfDataSetPoint.PowerSetPoint.ToString());
                    break;
                case "SetMatchManualMode":
                    Singleton<WcfClient>.Instance.InvokeService_DoOperation(TritonOperation.DeviceCmd.ToString(), TritonDevice.Rf.ToString(), AITRfOperation.MatchMode.ToString(), ((int)AITRfMatchMode.Manual).ToString());
                    // Match mode is both applied to the device and stored as a system setting.
                    SetConfig("System_MatchMode", ((int)AITRfMatchMode.Manual).ToString());
                    break;
                case "SetMatchAutoMode":
                    Singleton<WcfClient>.Instance.InvokeService_DoOperation(TritonOperation.DeviceCmd.ToString(), TritonDevice.Rf.ToString(), AITRfOperation.MatchMode.ToString(), ((int)AITRfMatchMode.Auto).ToString());
                    SetConfig("System_MatchMode", ((int)AITRfMatchMode.Auto).ToString());
                    break;
                // Sends the typed C1 value only when it lies in 0 to 100 inclusive; otherwise a
                // warning shows the rejected value and nothing is sent or stored.
                case "SetC1":
                    {
                        if (RfDataSetPoint.MatchPositionC1SetPoint >= 0 && RfDataSetPoint.MatchPositionC1SetPoint <= 100)
                        {
                            Singleton<WcfClient>.Instance.InvokeService_DoOperation(TritonOperation.DeviceCmd.ToString(), TritonDevice.Rf.ToString(),
                                        AITRfOperation.MatchPositionC1.ToString(), RfDataSetPoint.MatchPositionC1SetPoint.ToString());
                            SetConfig("System_MatchPositionC1", RfDataSetPoint.MatchPositionC1SetPoint.ToString());
                        }
                        else
                        {
                            MessageBox.Show(Resources.DiagnoseViewModel_DoRfOperation_C1ValueShouldBe0100CurrentSetting + RfDataSetPoint.MatchPositionC1SetPoint, Resources.DiagnoseViewModel_DoRfOperation_Warning, MessageBoxButton.OK);
                        }
                        break;
                    }
                // Steps C1 down by 5 and clamps at 0, e.g. 7 becomes 2 and 3 would become 0; the
                // new value is shown first, then range-checked, sent and saved.
                case "SetC1LowLow":
                    {
                        // The clamp only guards the lower bound, so a value typed above 100 stays
                        // above it after this step and is rejected by the range check below.
                        RfDataSetPoint.MatchPositionC1SetPoint = Math.Max(0, RfDataSetPoint.MatchPositionC1SetPoint - 5);
                        RfDataSetPoint.InvokePropertyChanged("MatchPositionC1SetPoint");
                        if (RfDataSetPoint.MatchPositionC1SetPoint >= 0 && RfDataSetPoint.MatchPositionC1SetPoint <= 100)
                        {
                            Singleton<WcfClient>.Instance.InvokeService_DoOperation(TritonOperation.DeviceCmd.ToString(), TritonDevice.Rf.ToString(),
                                        AITRfOperation.MatchPositionC1.ToString(), RfDataSetPoint.MatchPositionC1SetPoint.ToString());
                            SetConfig("System_MatchPositionC1", RfDataSetPoint.MatchPositionC1SetPoint.ToString());
                        }
                        else
                        {
                            MessageBox.Show(Resources.DiagnoseViewModel_DoRfOperation_C1ValueShouldBe0100CurrentSetting + RfDataSetPoint.MatchPositionC1SetPoint, Resources.DiagnoseViewModel_DoRfOperation_Warning, MessageBoxButton.OK);
                        }
                        break;
                    }
                // Steps C1 down by 1 with the same clamp at 0 and the same send-and-save path.
                case "SetC1Low":
                    {
                        RfDataSetPoint.MatchPositionC1SetPoint = Math.Max(0, RfDataSetPoint.MatchPositionC1SetPoint - 1);
                        RfDataSetPoint.InvokePropertyChanged("MatchPositionC1SetPoint");
                        if (RfDataSetPoint.MatchPositionC1SetPoint >= 0 && RfDataSetPoint.MatchPositionC1SetPoint <= 100)
                        {
                            Singleton<WcfClient>.Instance.InvokeService_DoOperation(TritonOperation.DeviceCmd.ToString(), TritonDevice.Rf.ToString(),
                                        AITRfOperation.MatchPositionC1.ToString(), RfDataSetPoint.MatchPositionC1SetPoint.ToString());
                            SetConfig("System_MatchPositionC1", RfDataSetPoint.MatchPositionC1SetPoint.ToString());
                        }
                        else
                        {
                            MessageBox.Show(Resources.DiagnoseViewModel_DoRfOperation_C1ValueShouldBe0100CurrentSetting + RfDataSetPoint.MatchPositionC1SetPoint, Resources.DiagnoseViewModel_DoRfOperation_Warning, MessageBoxButton.OK);
                        }
                        break;
                    }
                // Steps C1 up by 1 and clamps at 100, e.g. 100 stays 100.
                case "SetC1High":
                    {
                        RfDataSetPoint.MatchPositionC1SetPoint = Math.Min(100, RfDataSetPoint.MatchPositionC1SetPoint + 1);
                        RfDataSetPoint.InvokePropertyChanged("MatchPositionC1SetPoint");
                        if (RfDataSetPoint.MatchPositionC1SetPoint >= 0 && RfDataSetPoint.MatchPositionC1SetPoint <= 100)
                        {
                            Singleton<WcfClient>.Instance.InvokeService_DoOperation(TritonOperation.DeviceCmd.ToString(), TritonDevice.Rf.ToString(),
                                        AITRfOperation.MatchPositionC1.ToString(), RfDataSetPoint.MatchPositionC1SetPoint.ToString());
                            SetConfig("System_MatchPositionC1", RfDataSetPoint.MatchPositionC1SetPoint.ToString());
                        }
                        else
                        {
                            MessageBox.Show(Resources.DiagnoseViewModel_DoRfOperation_C1ValueShouldBe0100CurrentSetting + RfDataSetPoint.MatchPositionC1SetPoint, Resources.DiagnoseViewModel_DoRfOperation_Warning, MessageBoxButton.OK);
                        }
                        break;
                    }
                // Steps C1 up by 5 and clamps at 100, e.g. 98 becomes 100.
                case "SetC1HighHigh":
                    {
                        RfDataSetPoint.MatchPositionC1SetPoint = Math.Min(100, RfDataSetPoint.MatchPositionC1SetPoint + 5);
                        RfDataSetPoint.InvokePropertyChanged("MatchPositionC1SetPoint");
                        if (RfDataSetPoint.MatchPositionC1SetPoint >= 0 && RfDataSetPoint.MatchPositionC1SetPoint <= 100)
                        {
                            Singleton<WcfClient>.Instance.InvokeService_DoOperation(TritonOperation.DeviceCmd.ToString(), TritonDevice.Rf.ToString(),
                                        AITRfOperation.MatchPositionC1.ToString(), RfDataSetPoint.MatchPositionC1SetPoint.ToString());
                            SetConfig("System_MatchPositionC1", RfDataSetPoint.MatchPositionC1SetPoint.ToString());
                        }
                        else
                        {
                            MessageBox.Show(Resources.DiagnoseViewModel_DoRfOperation_C1ValueShouldBe0100CurrentSetting + RfDataSetPoint.MatchPositionC1SetPoint, Resources.DiagnoseViewModel_DoRfOperation_Warning, MessageBoxButton.OK);
                        }
                        break;
                    }
                // C2 follows the same rules as C1: a direct set must lie in 0 to 100, and steps of
                // 1 or 5 are clamped to that range before sending and saving.
                case "SetC2":
                    {
                        if (RfDataSetPoint.MatchPositionC2SetPoint >= 0 && RfDataSetPoint.MatchPositionC2SetPoint <= 100)
                        {
                            Singleton<WcfClient>.Instance.InvokeService_DoOperation(TritonOperation.DeviceCmd.ToString(), TritonDevice.Rf.ToString(),
                                        AITRfOperation.MatchPositionC2.ToString(), RfDataSetPoint.MatchPositionC2SetPoint.ToString());
                            SetConfig("System_MatchPositionC2", RfDataSetPoint.MatchPositionC2SetPoint.ToString());
                        }
                        else
                        {
                            MessageBox.Show(Resources.DiagnoseViewModel_DoRfOperation_C2ValueShouldBe0100CurrentSetting + RfDataSetPoint.MatchPositionC2SetPoint, Resources.DiagnoseViewModel_DoRfOperation_Warning, MessageBoxButton.OK);
                        }
                        break;
                    }
                // Steps C2 down by 5, clamped at 0.
                case "SetC2LowLow":
                    {
                        RfDataSetPoint.MatchPositionC2SetPoint = Math.Max(0, RfDataSetPoint.MatchPositionC2SetPoint - 5);
                        RfDataSetPoint.InvokePropertyChanged("MatchPositionC2SetPoint");
                        if (RfDataSetPoint.MatchPositionC2SetPoint >= 0 && RfDataSetPoint.MatchPositionC2SetPoint <= 100)
                        {
                            Singleton<WcfClient>.Instance.InvokeService_DoOperation(TritonOperation.DeviceCmd.ToString(), TritonDevice.Rf.ToString(),
                                        AITRfOperation.MatchPositionC2.ToString(), RfDataSetPoint.MatchPositionC2SetPoint.ToString());
                            SetConfig("System_MatchPositionC2", RfDataSetPoint.MatchPositionC2SetPoint.ToString());
                        }
                        else
                        {
                            MessageBox.Show(Resources.DiagnoseViewModel_DoRfOperation_C2ValueShouldBe0100CurrentSetting + RfDataSetPoint.MatchPositionC2SetPoint, Resources.DiagnoseViewModel_DoRfOperation_Warning, MessageBoxButton.OK);
                        }
                        break;
                    }
                // Steps C2 down by 1, clamped at 0.
                case "SetC2Low":
                    {
                        RfDataSetPoint.MatchPositionC2SetPoint = Math.Max(0, RfDataSetPoint.MatchPositionC2SetPoint - 1);
                        RfDataSetPoint.InvokePropertyChanged("MatchPositionC2SetPoint");
                        if (RfDataSetPoint.MatchPositionC2SetPoint >= 0 && RfDataSetPoint.MatchPositionC2SetPoint <= 100)
                        {
                            Singleton<WcfClient>.Instance.InvokeService_DoOperation(TritonOperation.DeviceCmd.ToString(), TritonDevice.Rf.ToString(),
                                        AITRfOperation.MatchPositionC2.ToString(), RfDataSetPoint.MatchPositionC2SetPoint.ToString());
                            SetConfig("System_MatchPositionC2", RfDataSetPoint.MatchPositionC2SetPoint.ToString());
                        }
                        else
                        {
                            MessageBox.Show(Resources.DiagnoseViewModel_DoRfOperation_C2ValueShouldBe0100CurrentSetting + RfDataSetPoint.MatchPositionC2SetPoint, Resources.DiagnoseViewModel_DoRfOperation_Warning, MessageBoxButton.OK);
                        }
                        break;
                    }
                // Steps C2 up by 1, clamped at 100.
                case "SetC2High":
                    {
                        RfDataSetPoint.MatchPositionC2SetPoint = Math.Min(100, RfDataSetPoint.MatchPositionC2SetPoint + 1);
                        RfDataSetPoint.InvokePropertyChanged("MatchPositionC2SetPoint");
                        if (RfDataSetPoint.MatchPositionC2SetPoint >= 0 && RfDataSetPoint.MatchPositionC2SetPoint <= 100)
                        {
                            Singleton<WcfClient>.Instance.InvokeService_DoOperation(TritonOperation.DeviceCmd.ToString(), TritonDevice.Rf.ToString(),
                                        AITRfOperation.MatchPositionC2.ToString(), RfDataSetPoint.MatchPositionC2SetPoint.ToString());
                            SetConfig("System_MatchPositionC2", RfDataSetPoint.MatchPositionC2SetPoint.ToString());
                        }
                        else
                        {
                            MessageBox.Show(Resources.DiagnoseViewModel_DoRfOperation_C2ValueShouldBe0100CurrentSetting + RfDataSetPoint.MatchPositionC2SetPoint, Resources.DiagnoseViewModel_DoRfOperation_Warning, MessageBoxButton.OK);
                        }
                        break;
                    }
                // Steps C2 up by 5, clamped at 100.
                case "SetC2HighHigh":
                    {
                        RfDataSetPoint.MatchPositionC2SetPoint = Math.Min(100, RfDataSetPoint.MatchPositionC2SetPoint + 5);
                        RfDataSetPoint.InvokePropertyChanged("MatchPositionC2SetPoint");
                        if (RfDataSetPoint.MatchPositionC2SetPoint >= 0 && RfDataSetPoint.MatchPositionC2SetPoint <= 100)
                        {
                            Singleton<WcfClient>.Instance.InvokeService_DoOperation(TritonOperation.DeviceCmd.ToString(), TritonDevice.Rf.ToString(),
                                        AITRfOperation.MatchPositionC2.ToString(), RfDataSetPoint.MatchPositionC2SetPoint.ToString());
                            SetConfig("System_MatchPositionC2", RfDataSetPoint.MatchPositionC2SetPoint.ToString());
                        }
                        else
                        {
                            MessageBox.Show(Resources.DiagnoseViewModel_DoRfOperation_C2ValueShouldBe0100CurrentSetting + RfDataSetPoint.MatchPositionC2SetPoint, Resources.DiagnoseViewModel_DoRfOperation_Warning, MessageBoxButton.OK);
                        }
                        break;
                    }
            }

        }

        /// <summary>
        /// Stores a named setting with an SCCommand sent through the Invoker channel of
        /// Triton160UiSystem, not through the WcfClient singleton that carries the device commands.
        /// </summary>
        private void SetConfig(string config, string value)
        {
            Singleton<Triton160UiSystem>.Instance.WCF.Invoker.DoOperation(TritonOperation.SCCommand.ToString(), config, value);
        }

        private void LeakCheck(object param)
        {
            Singleton<WcfClient>.Instance.InvokeService_DoOperation(TritonOperation.LeakCheck.ToString(),
                LeakCheckPumpDownTimeSetPoint,
                LeakCheckTimeSetPoint,
                LeakCheckModeSetPoint,
                EnableGasLine1.ToString(),
                EnableGasLine2.ToString(),
                EnableGasLine3.ToString(),
                EnableGasLine4.ToString(),
                EnableGasLine5.ToString());
        }

        private void AbortLeakCheck(object param)
        {
            // Only a Yes answer sends Abort; the operation carries no arguments, so it is not
            // limited to leak checks.
            if (MessageBox.Show(Resources.LeakCheckViewModel_AbortLeakCheck_DoYouWantToStopCurrentLeakCheckRunning, "JetPlasma", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                Singleton<WcfClient>.Instance.InvokeService_DoOperation(TritonOperation.Abort.ToString());

        }

        private void DeleteLeakCheck(object param)
        {
            // Without a selected row there is no id to send, so the user is told and the method
            // returns early.
            if (CurrentLeakCheckResultItem == null)
            {
                MessageBox.Show(Resources.LeakCheckViewModel_DeleteLeakCheck_DidNotSelectLeakCheckResult, "JetPlasma", MessageBoxButton.OK);
                return;
            }
            if (MessageBox.Show(Resources.LeakCheckViewModel_DeleteLeakCheck_DoYouWantToDeleteCurrentLeakCheckResult, "JetPlasma", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                Singleton<WcfClient>.Instance.InvokeService_DoOperation(TritonOperation.LeakCheckResultDelete.ToString(), CurrentLeakCheckResultItem.Id);
            // Runs whether the user answered Yes or No, so the list is reloaded from the server
            // either way.
            UpdateLeakCheckResult();
        }
    }
}
