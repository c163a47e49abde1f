/*
 * Shared base for these view models that routes polling, operation calls and device commands
 * through the system's WCF client. It also builds the list of monitored data items.
 * GetDataElements refreshes the registered config keys into SCLocal, starts from the monitor list
 * loaded from SystemConfigManager, renames or removes gas entries according to each gas line's
 * enable flag and name, and drops throttle-valve, N2-pressure and water-flow entries when those
 * features are disabled. The culture overload then reduces each entry to one display name.
 */
using Torrozo.Core.Common;
using Torrozo.Core.RT.Event;
using Torrozo.Core.RT.Log;
using Torrozo.Core.RT.SCCore;
using Torrozo.Core.UI.MVVM;
using Torrozo.Core.Util;
using Torrozo.Core.WCF;
using Torrozo.Triton160.Common;
using Torrozo.Triton160.UI.Config;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace Torrozo.Triton160.UI.ViewModel
{
    public class UIViewModelBase : SubscriptionViewModelBase
    {
        #region Property

        protected const string SystemDeviceModule = "Device.System";

        protected const string SystemStateModule = "System";
        [Torrozo.Core.Utilities.IgnorePropertyChange]
        protected SCValue SCLocal { get; set; }
        [Torrozo.Core.Utilities.IgnorePropertyChange]
        private List<Tuple<string, string, string, bool>> _allDataItems = new List<Tuple<string, string, string, bool>>();
        #endregion

        public UIViewModelBase(string vmName) : base(vmName)
        {
            SCLocal = new SCValue();

            PollDataFunction = (keys) => { return Singleton<Triton160UiSystem>.Instance.WCF.Query.PollData(keys); };

            // Accepts one to three arguments and passes them straight on. An array of any other
            // length is ignored without error.
            InvokeFunction = (param) =>
            {
                if (param.Length == 1)
                    Singleton<Triton160UiSystem>.Instance.WCF.InvokeService_DoOperation(param[0]);
                else if (param.Length == 2)
                    Singleton<Triton160UiSystem>.Instance.WCF.InvokeService_DoOperation(param[0], param[1]);
                else if (param.Length == 3)
                    Singleton<Triton160UiSystem>.Instance.WCF.InvokeService_DoOperation(param[0], param[1], param[2]);
            };

            DeviceFunction = (deviceName, operationName) =>
            {
                Singleton<Triton160UiSystem>.Instance.WCF.InvokeService_DoOperation(TritonOperation.DeviceCmd.ToString(),
                    deviceName,
                    operationName);
            };

            // Prefixes a DeviceCmd operation to two, three or four arguments. Other lengths do
            // nothing.
            DeviceControlFunction = (args) =>
            {
                if (args.Length == 2)
                    Singleton<Triton160UiSystem>.Instance.WCF.InvokeService_DoOperation(TritonOperation.DeviceCmd.ToString(),
                        args[0],
                        args[1]);
                else if (args.Length == 3)
                    Singleton<Triton160UiSystem>.Instance.WCF.InvokeService_DoOperation(TritonOperation.DeviceCmd.ToString(),
                        args[0],
                        args[1], args[2]);
                else if (args.Length == 4)
                    Singleton<Triton160UiSystem>.Instance.WCF.InvokeService_DoOperation(TritonOperation.DeviceCmd.ToString(),
                        args[0],
                        args[1], args[2], args[3]);
            };

            _allDataItems = Singleton<SystemConfigManager>.Instance.GetMonitorDataList();
        }

        public void UpdateAllConfig()
        {
            SCLocal.Update(Singleton<Triton160UiSystem>.Instance.WCF.Query.PollConfig(SCLocal.GetKeys()));
        }

        /// <summary>
        /// Keeps the key and the flag, and picks the third tuple item as the name when culture is
        /// exactly "zh-CN", otherwise the second. The keys come from a dictionary, so the Add calls
        /// cannot hit a duplicate.
        /// </summary>
        public Dictionary<string, Tuple<string, string, bool>> GetDataElements(string culture)
        {
            Dictionary<string, Tuple<string, string, bool>> localizedItems = new Dictionary<string, Tuple<string, string, bool>>();
            var dataItems = GetDataElements();

            foreach (var item in dataItems)
            {
                localizedItems.Add(item.Key, Tuple.Create(item.Value.Item1,
                                culture == "zh-CN" ? item.Value.Item3 : item.Value.Item2,
                                item.Value.Item4));
            }

            return localizedItems;
        }

        /// <summary>
        /// Builds a fresh dictionary on each call, so the renaming and removals below never change
        /// _allDataItems. If two entries share a key, the later one wins.
        /// </summary>
        public Dictionary<string, Tuple<string, string, string, bool>> GetDataElements()
        {
            UpdateAllConfig();

            Dictionary<string, Tuple<string, string, string, bool>> items = new Dictionary<string, Tuple<string, string, string, bool>>();
            foreach (var item in _allDataItems)
            {
                items[item.Item1] = item;
            }

            UpdateGasItem(SCLocal.GasLineConfig.Gas1Enable, SCLocal.GasLineConfig.Gas1Name, "Gas1", "System.IoMfc.MfcGas1.FeedBack", items);
            UpdateGasItem(SCLocal.GasLineConfig.Gas1Enable, SCLocal.GasLineConfig.Gas1Name, "Gas1", "System.IoMfc.MfcGas1.SetPoint", items);
            UpdateGasItem(SCLocal.GasLineConfig.Gas2Enable, SCLocal.GasLineConfig.Gas2Name, "Gas2", "System.IoMfc.MfcGas2.FeedBack", items);
            UpdateGasItem(SCLocal.GasLineConfig.Gas2Enable, SCLocal.GasLineConfig.Gas2Name, "Gas2", "System.IoMfc.MfcGas2.SetPoint", items);
            UpdateGasItem(SCLocal.GasLineConfig.Gas3Enable, SCLocal.GasLineConfig.Gas3Name, "Gas3", "System.IoMfc.MfcGas3.FeedBack", items);
            UpdateGasItem(SCLocal.GasLineConfig.Gas3Enable, SCLocal.GasLineConfig.Gas3Name, "Gas3", "System.IoMfc.MfcGas3.SetPoint", items);
            UpdateGasItem(SCLocal.GasLineConfig.Gas4Enable, SCLocal.GasLineConfig.Gas4Name, "Gas4", "System.IoMfc.MfcGas4.FeedBack", items);
            UpdateGasItem(SCLocal.GasLineConfig.Gas4Enable, SCLocal.GasLineConfig.Gas4Name, "Gas4", "System.IoMfc.MfcGas4.SetPoint", items);
            UpdateGasItem(SCLocal.GasLineConfig.Gas5Enable, SCLocal.GasLineConfig.Gas5Name, "Gas5", "System.IoMfc.MfcGas5.FeedBack", items);
            UpdateGasItem(SCLocal.GasLineConfig.Gas5Enable, SCLocal.GasLineConfig.Gas5Name, "Gas5", "System.IoMfc.MfcGas5.SetPoint", items);

            // Removal of an absent key is a no-op, so these calls are harmless when the monitor
            // list lacks the entries.
            if (!SCLocal.PressureControlConfig.EnableThrottleValve)
            {
                items.Remove("System.IoThrottleValve.ThrottleValve.TVPosition");
                items.Remove("System.IoThrottleValve.ThrottleValve.TVPositionSetPoint");
                items.Remove("System.IoThrottleValve.ThrottleValve.TVPressure");
                items.Remove("System.IoThrottleValve.ThrottleValve.TVPressureSetPoint");
            }

            if (!SCLocal.PressureControlConfig.PumpEnableN2Pressure)
            {
                items.Remove("System.IoPump.MainPump.N2PressureValue");
            }

            if (!SCLocal.PressureControlConfig.PumpEnableWaterFlow)
            {
                items.Remove("System.IoPump.MainPump.WaterFlowValue");
            }

            return items;
        }

        /// <summary>
        /// When the gas line is enabled and the key is present, replaces every occurrence of id in
        /// both names with the configured name. For example, "Gas1 FeedBack" with Gas1Name "Ar"
        /// becomes "Ar FeedBack". A disabled line or a missing key removes the entry.
        /// </summary>
        private void UpdateGasItem(bool enable, string display, string id, string key,
            Dictionary<string, Tuple<string, string, string, bool>> items)
        {
            if (enable && items.ContainsKey(key))
            {
                items[key] = Tuple.Create(key,
                    items[key].Item2.Replace(id, display),
                    items[key].Item3.Replace(id, display),
                    items[key].Item4);
            }
            else
            {
                items.Remove(key);
            }
        }
    }
}
