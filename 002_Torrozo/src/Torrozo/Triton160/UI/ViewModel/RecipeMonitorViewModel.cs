/*
 * Feeds a live process chart with readings whose set of columns depends on the current
 * configuration and UI language. The constructor registers the gas-line, RF and pressure-control
 * config keys that the base class's GetDataElements consults. Each Poll first rebuilds the
 * localized column list on the UI thread, then fetches data for those keys, then appends the
 * result to the chart on the UI thread again. A CultureChanged subscription updates the culture
 * used for column names on the next poll.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Torrozo.Core.RT.Log;
using Torrozo.Core.UI.ControlDataContext;
using Torrozo.Core.Util;
using Torrozo.Core.WCF;

namespace Torrozo.Triton160.UI.ViewModel
{
    using Torrozo.Triton160.Common;
    class RecipeMonitorViewModel : UIViewModelBase
    {
        #region Property

        public ProcessDataChartDataItem ProcessChartData { get; set; }

        /// <summary>
        /// Read on each Poll to choose column names, and replaced whenever the system raises
        /// CultureChanged.
        /// </summary>
        private string _culture = Singleton<Triton160UiSystem>.Instance.Culture;

        #endregion

        public RecipeMonitorViewModel() : base("RecipeMonitorViewModel")
        {
            ProcessChartData = new ProcessDataChartDataItem(18000);

            Singleton<Triton160UiSystem>.Instance.CultureChanged += CultureChanged;
            // 获取Recipe中配置相关的系统配置信息
            SCLocal.SetKeys(new List<string>()
            {
                "GasLineConfig_Gas1Enable", "GasLineConfig_Gas1Name",
                "GasLineConfig_Gas2Enable", "GasLineConfig_Gas2Name",
                "GasLineConfig_Gas3Enable", "GasLineConfig_Gas3Name",
                "GasLineConfig_Gas4Enable", "GasLineConfig_Gas4Name",
                "GasLineConfig_Gas5Enable", "GasLineConfig_Gas5Name",
                "RfConfig_EnablePulsingFunction",
                "PressureControlConfig_EnableThrottleValve",
                "PressureControlConfig_PumpEnableN2Pressure", "PressureControlConfig_PumpEnableWaterFlow",
            });
        }

        private void CultureChanged(string culture)
        {
            _culture = culture;
        }

        /// <summary>
        /// Touches the chart only inside Dispatcher.Invoke, so the chart changes on the UI thread.
        /// PollData runs between the two dispatcher calls, with the keys gathered in the first
        /// call.
        /// </summary>
        protected override void Poll()
        {
            Dictionary<string, System.Tuple<string, string, bool>> items = null;
            List<string> keys = new List<string>();

            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                // GetDataElements also calls UpdateAllConfig, so a config query runs here on the
                // dispatcher before the columns are rebuilt.
                items = GetDataElements(_culture);
                keys = items.Keys.ToList();
                ProcessChartData.UpdateColumns(items);
            }));

            var result = Singleton<Triton160UiSystem>.Instance.WCF.Query.PollData(keys);

            Application.Current.Dispatcher.Invoke(new Action(() => { ProcessChartData.AppendData(result); }));
        }
    }
}
