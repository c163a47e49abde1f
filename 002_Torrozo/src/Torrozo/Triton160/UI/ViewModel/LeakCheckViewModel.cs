/*
 * Runs chamber leak checks and lists their past results. Subscribed system state (auto mode, PM
 * status, chamber pressure, elapsed time) drives the derived flags that enable or disable
 * controls. LeakCheck sends the edited setpoints as one ordered argument array. AbortLeakCheck and
 * DeleteLeakCheck ask for confirmation first. Before each subscription update, an edge trigger on
 * IsLeakCheck notices when a leak check ends and reloads the history list on the UI thread.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using Torrozo.Core.RT.Log;
using Torrozo.Core.UI.MVVM;
using Torrozo.Core.Util;
using Torrozo.Core.Utilities;
using Torrozo.Triton160.Common;
using Torrozo.Triton160.UI.Properties;
using Torrozo.Triton160.UI.Wcf;

namespace Torrozo.Triton160.UI.ViewModel
{
    class LeakCheckViewModel : UIViewModelBase
    {
        public ICommand LeakCheckCommand { get; private set; }

        public ICommand AbortCommand { get; private set; }

        public ICommand DeleteCommand { get; private set; }

        public List<LeakCheckResultItem> LeakCheckResultList { get; set; }

        [Subscription(StateData.IsAutoMode, "PM")]
        public bool IsAutoMode { get; set; }

        [Subscription(TritonDevice.PressureMeterChamber, "Device.System")]
        public Torrozo.Core.Common.DeviceData.AITPressureMeterData ChamberPressure { get; set; }

        [Subscription(StateData.CurrentModuleState, "PM")]
        public int PMStatus { get; set; }

        [Subscription(StateData.LeakCheckElapseTime, "PM")]
        public string LeakCheckElapseTime { get; set; }

        public bool IsManualMode
        {
            get
            {
                return !this.IsAutoMode;
            }
        }

        /// <summary>
        /// A leak check can start only in manual mode while the PM reports Idle.
        /// </summary>
        public bool IsEnableLeakCheck
        {
            get
            {
                return !this.IsAutoMode
                    && this.PMStatus == (int) PMState.Idle;
            }
        }

        [IgnorePropertyChange]
        public string LeakCheckModeSetPoint { get; set; }

        /// <summary>
        /// The gas-line checkboxes apply only when the mode setpoint string equals the
        /// Pump_Vent enum name.
        /// </summary>
        public bool IsEnableGasLine
        {
            get
            {
                return this.LeakCheckModeSetPoint ==  LeakCheckMode.Pump_Vent.ToString();
            }
        }

        [IgnorePropertyChange]
        public string LeakCheckPumpDownTimeSetPoint { get; set; }

        [IgnorePropertyChange]
        public string LeakCheckTimeSetPoint { get; set; }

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
                return this.PMStatus == (int)PMState.LeakCheck;
            }
        }

        /// <summary>
        /// If PMStatus matches no defined PMState value, enum formatting gives the number as text.
        /// </summary>
        public string Status
        {
            get
            {
                return ((PMState)this.PMStatus).ToString();
            }
        }

        /// <summary>
        /// Rounds to whole units and appends the unit with no space; for example, FeedBack 12.6
        /// becomes "13" followed by Unit. Before any pressure data arrives it shows "0".
        /// </summary>
        public string Pressure
        {
            get 
            {
                return this.ChamberPressure == null ? "0" : string.Format("{0:F0}{1}", this.ChamberPressure.FeedBack, this.ChamberPressure.Unit);
            }
        }

        [IgnorePropertyChange]
        public LeakCheckResultItem CurrentLeakCheckResultItem { get; set; }

        /// <summary>
        /// Holds the edge state between updates, so it must live as long as the view model.
        /// </summary>
        F_TRIG _trigLeakCheckFinished = new F_TRIG();

        public LeakCheckViewModel()
            : base("LeakCheckViewModel")
        {
            this.LeakCheckCommand = new DelegateCommand<object>(this.LeakCheck);
            this.AbortCommand = new DelegateCommand<object>(this.AbortLeakCheck);
            this.DeleteCommand = new DelegateCommand<object>(this.DeleteLeakCheck);

            // Defaults are Chamber only, "3" for both times, and all five gas lines enabled.
            this.LeakCheckModeSetPoint = LeakCheckMode.ChamberOnly.ToString();
            this.LeakCheckPumpDownTimeSetPoint = "3";
            this.LeakCheckTimeSetPoint = "3";
            this.EnableGasLine1 = true;
            this.EnableGasLine2 = true;
            this.EnableGasLine3 = true;
            this.EnableGasLine4 = true;
            this.EnableGasLine5 = true;

            // These properties are marked IgnorePropertyChange, so their starting values are
            // announced here explicitly.
            this.InvokePropertyChanged("LeakCheckModeSetPoint");
            this.InvokePropertyChanged("LeakCheckPumpDownTimeSetPoint");
            this.InvokePropertyChanged("LeakCheckTimeSetPoint");
            this.InvokePropertyChanged("EnableGasLine1");
            this.InvokePropertyChanged("EnableGasLine2");
            this.InvokePropertyChanged("EnableGasLine3");
            this.InvokePropertyChanged("EnableGasLine4");
            this.InvokePropertyChanged("EnableGasLine5");
        }

        /// <summary>
        /// Replaces the whole list with a new query result instead of changing items, then
        /// announces the new reference.
        /// </summary>
        public void UpdateLeakCheckResult()
        {
            this.LeakCheckResultList = Singleton<Triton160UiSystem>.Instance.WCF.Query.GetHistoryLeakCheck();
            this.InvokePropertyChanged("LeakCheckResultList");
        }

        protected override void InvokeBeforeUpdateProperty(Dictionary<string, object> data)
        {
            // CLK follows IsLeakCheck on every update, so Q is true only on the one update where
            // a running leak check stops.
            _trigLeakCheckFinished.CLK = this.IsLeakCheck;
            if (_trigLeakCheckFinished.Q)
                Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        UpdateLeakCheckResult();
                    }));
        }

        void LeakCheck(object param)
        {
            Singleton<WcfClient>.Instance.InvokeService_DoOperation(TritonOperation.LeakCheck.ToString(), new string[]
                {this.LeakCheckPumpDownTimeSetPoint,
                this.LeakCheckTimeSetPoint,
                this.LeakCheckModeSetPoint,
                this.EnableGasLine1.ToString(),
                this.EnableGasLine2.ToString(),
                this.EnableGasLine3.ToString(),
                this.EnableGasLine4.ToString(),
                this.EnableGasLine5.ToString()});   
        }

        /// <summary>
        /// The abort is sent only after the operator answers Yes.
        /// </summary>
        void AbortLeakCheck(object param)
        {
            if(MessageBox.Show(Resources.LeakCheckViewModel_AbortLeakCheck_DoYouWantToStopCurrentLeakCheckRunning, "JetPlasma", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                Singleton<WcfClient>.Instance.InvokeService_DoOperation(TritonOperation.Abort.ToString());
        }

        /// <summary>
        /// Requires a selected history row. The delete uses that row's Id and runs only after the
        /// operator confirms.
        /// </summary>
        void DeleteLeakCheck(object param)
        {
            if(this.CurrentLeakCheckResultItem == null)
            {
                MessageBox.Show(Resources.LeakCheckViewModel_DeleteLeakCheck_DidNotSelectLeakCheckResult, "JetPlasma", MessageBoxButton.OK);
                return;
            }

            if(MessageBox.Show(Resources.LeakCheckViewModel_DeleteLeakCheck_DoYouWantToDeleteCurrentLeakCheckResult, "JetPlasma", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                Singleton<WcfClient>.Instance.InvokeService_DoOperation(TritonOperation.LeakCheckResultDelete.ToString(), this.CurrentLeakCheckResultItem.Id);
            // The history is reloaded whether or not the operator confirmed the delete.
            UpdateLeakCheckResult();
        }
    }
}
