/*
 * Lets the operator edit hardware configuration setpoints, send them to the tool and reset
 * maintenance counters, while RF and pump statistics arrive through subscriptions. Two separate
 * SCValue objects hold the configuration: ConfigFeedBack for what the tool reports and
 * ConfigSetPoint for what the screen edits. UpdateConfig refreshes both from a poll and then
 * re-announces every property. SetConfig reads selected values out of ConfigSetPoint by reflection
 * and sends each one, and Reset sends a statistics reset for one named counter.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Input;
using Torrozo.Core.Common.DeviceData;
using Torrozo.Core.RT.Log;
using Torrozo.Core.RT.SCCore;
using Torrozo.Core.UI.MVVM;
using Torrozo.Core.Util;
using Torrozo.Core.Utilities;
using Torrozo.Triton160.Common;

namespace Torrozo.Triton160.UI.ViewModel
{
    public class HardwareConfigViewModel : UIViewModelBase
    {
        [Subscription(TritonDevice.StatisticsRfOnTime, "Device.System")]
        public AITStatisticsData RfStatistics { get; set; }

        [Subscription(TritonDevice.StatisticsPumpOnTime, "Device.System")]
        public AITStatisticsData PumpStatistics { get; set; }

        public ICommand SetConfigCommand
        {
            get;
            private set;
        }

        [IgnorePropertyChange]
        public ICommand ResetCommand { get; set; }

        [IgnorePropertyChange]
        public SCValue ConfigFeedBack { get; set; }

        [IgnorePropertyChange]
        public SCValue ConfigSetPoint { get; set; }

        public HardwareConfigViewModel()
            : base("HardwareConfigViewModel")
        {
            this.SetConfigCommand = new DelegateCommand<object>(this.SetConfig);
            this.ResetCommand = new DelegateCommand<object>(this.Reset);

            // Feedback and setpoint are separate instances, so edits bound to ConfigSetPoint never
            // change the displayed ConfigFeedBack object.
            this.ConfigFeedBack = new SCValue();
            this.ConfigSetPoint = new SCValue();

            this.ConfigFeedBack.RetrieveAll();
            this.ConfigSetPoint.RetrieveAll();
        }

        /// <summary>
        /// param is a semicolon-separated list of three-part dotted paths. For an entry "A.B.C", B
        /// names a property of SCValue and C names a property of the object that B returns from
        /// ConfigSetPoint; that value is sent with key "B_C". The first part is never used. Each
        /// valid entry causes its own service call.
        /// </summary>
        private void SetConfig(object param)
        {
            string[] cfgSetPointList = param.ToString().Split(new char[] { ';' });
            foreach (string cfgSetPoint in cfgSetPointList)
            {
                // Empty entries, such as the one a trailing semicolon leaves, are skipped without
                // logging.
                if (string.IsNullOrEmpty(cfgSetPoint))
                    continue;

                string[] items = cfgSetPoint.Split(new char[] { '.' });
                // An entry with fewer or more than three parts is logged and skipped, and the
                // remaining entries are still processed.
                if (items.Length != 3)
                {
                    Torrozo.Core.RT.Log.LOG.Error("Error SetConfig parameter" + param);
                    continue;
                }

                string key = items[1] + "_" + items[2];
                object setPointValue = null;
                PropertyInfo[] scValueProperties = typeof(SCValue).GetProperties();
                foreach (PropertyInfo scValueProperty in scValueProperties)
                {
                    if (scValueProperty.Name == items[1])
                    {
                        object group = scValueProperty.GetValue(this.ConfigSetPoint, null);

                        PropertyInfo[] groupProperties = group.GetType().GetProperties();
                        foreach (PropertyInfo groupProperty in groupProperties)
                        {
                            if (groupProperty.Name == items[2])
                            {
                                setPointValue = groupProperty.GetValue(group, null);
                                Singleton<Triton160UiSystem>.Instance.WCF.InvokeService_DoOperation(TritonOperation.SCCommand.ToString(), key, setPointValue);
                                // Both loops stop at the first name match. An entry whose names
                                // match no property sends nothing and logs nothing.
                                break;
                            }
                        }
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Sends the counter name taken from param together with the ResetPMInterval operation.
        /// </summary>
        void Reset(object param)
        {
            Singleton<Triton160UiSystem>.Instance.WCF.InvokeService_DoOperation(TritonOperation.DeviceCmd.ToString(), param.ToString(), AITStatisticsOperation.ResetPMInterval.ToString());
        }

        /// <summary>
        /// Each object is polled with its own key set and updated in place, so a full
        /// property-changed pass is raised afterwards to refresh the bindings.
        /// </summary>
        public void UpdateConfig()
        {
            this.ConfigFeedBack.Update(Singleton<Triton160UiSystem>.Instance.WCF.Query.PollConfig(this.ConfigFeedBack.GetKeys()));
            this.ConfigSetPoint.Update(Singleton<Triton160UiSystem>.Instance.WCF.Query.PollConfig(this.ConfigSetPoint.GetKeys()));

            this.InvokeAllPropertyChanged();
        }

        /// <summary>
        /// While a statistics property is still null, a change for its PM-interval setpoint name is
        /// raised whenever the incoming data holds an AITStatisticsData under that device's
        /// "Device.System." key. The check is skipped once the property holds a value.
        /// </summary>
        protected override void InvokeBeforeUpdateProperty(Dictionary<string, object> data)
        {
            if (this.RfStatistics == null)
            {
                string propertyName = "Device.System." + TritonDevice.StatisticsRfOnTime;
                if (data.ContainsKey(propertyName))
                {
                    AITStatisticsData statistics = data[propertyName] as AITStatisticsData;
                    if (statistics != null)
                        base.InvokePropertyChanged("RfStatisticsPMIntervalSetPoint");
                }
            }

            if (this.PumpStatistics == null)
            {
                string propertyName = "Device.System." + TritonDevice.StatisticsPumpOnTime;
                if (data.ContainsKey(propertyName))
                {
                    AITStatisticsData statistics = data[propertyName] as AITStatisticsData;
                    if (statistics != null)
                        base.InvokePropertyChanged("PumpStatisticsPMIntervalSetPoint");
                }
            }
        }
    }
}
