/*
 * The overview screen: the chamber's live state (PM state, mode, pressure, RF, the five gas lines)
 * and the manual operations, each sent to RT under its TritonOperation name: pump down, stop pump,
 * vent, cycle purge, gas flow with the five MFC set points (boxed doubles, sccm), stop gas flow,
 * RF power (the power and, in manual match mode, C1/C2 through Rf's device commands, then RfPower
 * with the on time in s), abort recipe and skip step (both confirmed first), and a gas line's
 * valve turned through its device command (opened when it reports closed, closed when open).
 * Entered values are checked as the resource texts say before anything is sent. The operations run
 * only with full control permission, which the view sets at load.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Input;
using Torrozo.Core.Common.DeviceData;
using Torrozo.Core.UI.MVVM;
using Torrozo.Core.Util;
using Torrozo.Core.Utilities;
using Torrozo.Triton160.Common;
using Torrozo.Triton160.UI;
using Torrozo.Triton160.UI.Properties;
using Torrozo.Triton160.UI.ViewModel;

namespace Triton160.UI.ViewModel
{
    internal class OverviewViewModel : UIViewModelBase
    {
        [Subscription(StateData.CurrentModuleState, "PM")]
        public int PMStatus { get; set; }

        [Subscription(StateData.IsAutoMode, "PM")]
        public bool IsAutoMode { get; set; }

        [Subscription(TritonDevice.PressureMeterChamber, "Device.System")]
        public AITPressureMeterData ChamberPressure { get; set; }

        [Subscription(TritonDevice.Rf, "Device.System")]
        public AITRfData Rf { get; set; }

        [Subscription(TritonDevice.ValveMfc1, "Device.System")]
        public AITValveData ValveMfc1 { get; set; }

        [Subscription(TritonDevice.ValveMfc2, "Device.System")]
        public AITValveData ValveMfc2 { get; set; }

        [Subscription(TritonDevice.ValveMfc3, "Device.System")]
        public AITValveData ValveMfc3 { get; set; }

        [Subscription(TritonDevice.ValveMfc4, "Device.System")]
        public AITValveData ValveMfc4 { get; set; }

        [Subscription(TritonDevice.ValveMfc5, "Device.System")]
        public AITValveData ValveMfc5 { get; set; }

        [Subscription(TritonDevice.MfcGas1, "Device.System")]
        public AITMfcData MfcGas1 { get; set; }

        [Subscription(TritonDevice.MfcGas2, "Device.System")]
        public AITMfcData MfcGas2 { get; set; }

        [Subscription(TritonDevice.MfcGas3, "Device.System")]
        public AITMfcData MfcGas3 { get; set; }

        [Subscription(TritonDevice.MfcGas4, "Device.System")]
        public AITMfcData MfcGas4 { get; set; }

        [Subscription(TritonDevice.MfcGas5, "Device.System")]
        public AITMfcData MfcGas5 { get; set; }

        public string Status
        {
            get { return ((PMState)PMStatus).ToString(); }
        }

        public string Pressure
        {
            get { return ChamberPressure == null ? "0" : string.Format("{0:F0}{1}", ChamberPressure.FeedBack, ChamberPressure.Unit); }
        }

        [IgnorePropertyChange]
        public bool IsFullControlPermission { get; set; }

        /// <summary>
        /// The MFC set points of gas lines 1 to 5, sccm; empty counts as 0.
        /// </summary>
        [IgnorePropertyChange]
        public string MfcSetPoint1 { get; set; }

        [IgnorePropertyChange]
        public string MfcSetPoint2 { get; set; }

        [IgnorePropertyChange]
        public string MfcSetPoint3 { get; set; }

        [IgnorePropertyChange]
        public string MfcSetPoint4 { get; set; }

        [IgnorePropertyChange]
        public string MfcSetPoint5 { get; set; }

        /// <summary>
        /// RF power in W, 0 to Rf.ScalePower.
        /// </summary>
        [IgnorePropertyChange]
        public string RfPowerSetPoint { get; set; }

        /// <summary>
        /// RF on time in s.
        /// </summary>
        [IgnorePropertyChange]
        public string RfOnTimeSetPoint { get; set; }

        /// <summary>
        /// Match positions 0 to 100; left empty, the match keeps its positions.
        /// </summary>
        [IgnorePropertyChange]
        public string MatchC1SetPoint { get; set; }

        [IgnorePropertyChange]
        public string MatchC2SetPoint { get; set; }

        public ICommand PumpDownCommand { get; private set; }
        public ICommand StopPumpCommand { get; private set; }
        public ICommand VentCommand { get; private set; }
        public ICommand CyclePurgeCommand { get; private set; }
        public ICommand GasFlowCommand { get; private set; }
        public ICommand StopGasFlowCommand { get; private set; }
        public ICommand RfPowerCommand { get; private set; }
        public ICommand AbortRecipeCommand { get; private set; }
        public ICommand SkipStepCommand { get; private set; }
        public ICommand TurnValveCommand { get; private set; }

        public OverviewViewModel() : base("OverviewViewModel")
        {
            Func<object, bool> canOperate = param => IsFullControlPermission;
            PumpDownCommand = new DelegateCommand<object>(param => DoOperation(TritonOperation.PumpDown), canOperate);
            StopPumpCommand = new DelegateCommand<object>(param => DoOperation(TritonOperation.StopPumpDown), canOperate);
            VentCommand = new DelegateCommand<object>(param => DoOperation(TritonOperation.Vent), canOperate);
            CyclePurgeCommand = new DelegateCommand<object>(DoCyclePurge, canOperate);
            GasFlowCommand = new DelegateCommand<object>(DoGasFlow, canOperate);
            StopGasFlowCommand = new DelegateCommand<object>(param => DoOperation(TritonOperation.StopGasFlow), canOperate);
            RfPowerCommand = new DelegateCommand<object>(DoRfPower, canOperate);
            AbortRecipeCommand = new DelegateCommand<object>(AbortRecipe, canOperate);
            SkipStepCommand = new DelegateCommand<object>(SkipStep, canOperate);
            TurnValveCommand = new DelegateCommand<object>(TurnValve, canOperate);

            // The view checks typed power against Rf.ScalePower before the first poll.
            Rf = new AITRfData();
        }

        private void DoOperation(TritonOperation operation, params object[] args)
        {
            Singleton<Triton160UiSystem>.Instance.WCF.InvokeService_DoOperation(operation.ToString(), args);
        }

        private void DoCyclePurge(object param)
        {
            if (Rf.IsRfOn)
            {
                Warn(Resources.OverviewViewModel_DoCyclePurge_RFOnCanNotPurge);
                return;
            }
            DoOperation(TritonOperation.CyclePurge);
        }

        /// <summary>
        /// GasFlow takes the five set points as boxed doubles; each must be a number (or empty)
        /// and at least one above 0.
        /// </summary>
        private void DoGasFlow(object param)
        {
            string[] texts = { MfcSetPoint1, MfcSetPoint2, MfcSetPoint3, MfcSetPoint4, MfcSetPoint5 };
            object[] setPoints = new object[texts.Length];
            bool anyFlow = false;
            for (int i = 0; i < texts.Length; i++)
            {
                double value = 0;
                if (!string.IsNullOrEmpty(texts[i]) && !TryParse(texts[i], out value))
                {
                    Warn(Resources.OverviewViewModel_DoGasFlow_SetFlowValueBeforeFlowingGas);
                    return;
                }
                setPoints[i] = value;
                anyFlow |= value > 0;
            }

            if (!anyFlow)
            {
                Warn(Resources.OverviewViewModel_DoGasFlow_SetFlowValueBeforeFlowingGas);
                return;
            }
            DoOperation(TritonOperation.GasFlow, setPoints);
        }

        /// <summary>
        /// Sets the power (and the match positions given, in manual match mode) through Rf's
        /// device commands, then starts RfPower for the on time.
        /// </summary>
        private void DoRfPower(object param)
        {
            double power, onTime, c1 = 0, c2 = 0;
            if (!TryParse(RfPowerSetPoint, out power) || power < 0 || power > Rf.ScalePower)
            {
                Warn(string.Format(Resources.OverviewViewModel_DoRfPower_Power0IsNotValidShouldBeIn0And1, RfPowerSetPoint));
                return;
            }
            if (!string.IsNullOrEmpty(MatchC1SetPoint) && (!TryParse(MatchC1SetPoint, out c1) || c1 < 0 || c1 > 100))
            {
                Warn(string.Format(Resources.OverviewViewModel_DoRfPower_RFMatchPositionC1Value0IsNotValueShouldBeIn0100, MatchC1SetPoint));
                return;
            }
            if (!string.IsNullOrEmpty(MatchC2SetPoint) && (!TryParse(MatchC2SetPoint, out c2) || c2 < 0 || c2 > 100))
            {
                Warn(string.Format(Resources.OverviewViewModel_DoRfPower_RFMatchPositionC2Value0IsNotValueShouldBeIn0100, MatchC2SetPoint));
                return;
            }
            if (!TryParse(RfOnTimeSetPoint, out onTime) || onTime <= 0)
            {
                Warn(string.Format(Resources.OverviewViewModel_DoRfPower_RFPowerOnTime0NotValid, RfOnTimeSetPoint));
                return;
            }

            bool hasMatch = !string.IsNullOrEmpty(MatchC1SetPoint) || !string.IsNullOrEmpty(MatchC2SetPoint);
            if (hasMatch && Rf.MatchMode != (int)AITRfMatchMode.Manual)
            {
                Warn(string.Format(Resources.OverviewViewModel_DoRfPower_RFMatchModeNotInManualModeMatchPositionC1C2WillNotBeEffective, (AITRfMatchMode)Rf.MatchMode));
            }
            else
            {
                if (!string.IsNullOrEmpty(MatchC1SetPoint))
                    DoOperation(TritonOperation.DeviceCmd, TritonDevice.Rf.ToString(), AITRfOperation.MatchPositionC1.ToString(), c1.ToString(CultureInfo.InvariantCulture));
                if (!string.IsNullOrEmpty(MatchC2SetPoint))
                    DoOperation(TritonOperation.DeviceCmd, TritonDevice.Rf.ToString(), AITRfOperation.MatchPositionC2.ToString(), c2.ToString(CultureInfo.InvariantCulture));
            }

            DoOperation(TritonOperation.DeviceCmd, TritonDevice.Rf.ToString(), AITRfOperation.Power.ToString(), power.ToString(CultureInfo.InvariantCulture));
            DoOperation(TritonOperation.RfPower, onTime);
        }

        /// <summary>
        /// param is the clicked gas line's valve device name.
        /// </summary>
        private void TurnValve(object param)
        {
            foreach (AITValveData valve in new[] { ValveMfc1, ValveMfc2, ValveMfc3, ValveMfc4, ValveMfc5 })
            {
                if (valve != null && valve.DeviceName == (string)param)
                    DoOperation(TritonOperation.DeviceCmd, valve.DeviceName, "TurnValve", !valve.Feedback);
            }
        }

        private void AbortRecipe(object param)
        {
            if (Confirm(Resources.OverviewViewModel_AbortRecipe_DoYouWantToStopCurrentRecipeRunning))
                DoOperation(TritonOperation.RecipeAbort);
        }

        private void SkipStep(object param)
        {
            if (Confirm(Resources.OverviewViewModel_SkipRecipe_SkipToNextStep))
                DoOperation(TritonOperation.SkipStep);
        }

        private static bool TryParse(string text, out double value)
        {
            return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
        }

        // The message boxes are kept in their own methods, so the operations that show none run
        // without WPF (the tests run them under Mono).
        private static void Warn(string text)
        {
            MessageBox.Show(text, "Triton160", MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        private static bool Confirm(string text)
        {
            return MessageBox.Show(text, "Triton160", MessageBoxButton.YesNo) == MessageBoxResult.Yes;
        }
    }
}
