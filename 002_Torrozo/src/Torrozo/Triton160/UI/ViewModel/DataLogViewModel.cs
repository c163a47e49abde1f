/*
 * View model for the history viewer. Recipe and run lists are fetched from the WCF query service
 * for a time range. Picking a run loads its logged values for the chart columns of the current
 * culture and pushes them to the chart. A culture change only updates a stored string, which takes
 * effect on the next load.
 */
using System.Linq;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using Torrozo.Core.UI.ControlDataContext;
using Torrozo.Core.Util;
using Torrozo.Triton160.Common;

namespace Torrozo.Triton160.UI.ViewModel
{
    internal class DataLogViewModel:UIViewModelBase
    {
        public ProcessDataChartDataItem ProcessChartData { get; set; }
        public ObservableCollection<string> RecipeList { get; set; }
        public List<DataLogItem> DataLogList { get; set; }
        public List<HistoryDataItem> ProcessData { get; set; }
        


        public DataLogViewModel()
            : base("DataLogViewModel")
        {
            ProcessChartData = new ProcessDataChartDataItem(60 * 1000);//1M
            Singleton<Triton160UiSystem>.Instance.CultureChanged += new Action<string>(CultureChanged);
            SCLocal.SetKeys(new List<string>() { "GasLineConfig_Gas1Enable", "GasLineConfig_Gas1Name","GasLineConfig_Gas2Enable","GasLineConfig_Gas2Name","GasLineConfig_Gas3Enable","GasLineConfig_Gas3Name","GasLineConfig_Gas4Enable","GasLineConfig_Gas4Name","GasLineConfig_Gas5Enable","GasLineConfig_Gas5Name",
                "RfConfig_EnablePulsingFunction","PressureControlConfig_EnableThrottleValve" ,"PressureControlConfig_PumpEnableN2Pressure","PressureControlConfig_PumpEnableWaterFlow"});
        }
                /// <summary>
                /// Starts at the culture set at start-up and follows CultureChanged.
                /// </summary>
                private string _culture = Singleton<Triton160UiSystem>.Instance.Culture;
        private void CultureChanged(string culture)
        { 
            _culture = culture;
        }

        public void UpdateRecipeList(DateTime from, DateTime to)
        {
            ObservableCollection<string> list = new ObservableCollection<string>();
            // A null result leaves an empty list. A new collection is assigned each time, so the
            // property-changed call is what rebinds it.
            List<string> rcpList = Singleton<Triton160UiSystem>.Instance.WCF.Query.GetHistoryRecipeList(from, to);
            if (rcpList != null)
                rcpList.ForEach(list.Add);            
            RecipeList = list;
            InvokePropertyChanged("RecipeList");
        }

        public void UpdateDataLogList(DateTime from, DateTime to, string recipe, string lot)
        {
            DataLogList = Singleton<Triton160UiSystem>.Instance.WCF.Query.GetHistoryDataLogList(from, to, recipe, lot);
            InvokePropertyChanged("DataLogList");
        }

        public void UpdateData(DataLogItem dataLog)
        {
            // A null run clears the chart and leaves ProcessData as it was.
            if (dataLog == null)
            {
                ProcessChartData.ClearData();
            }
            else
            {
                List<string> keys = new List<string>();
                // Invoke is synchronous, so keys is filled and the columns updated on the UI
                // thread before the query below uses keys.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    Dictionary<string, Tuple<string, string, bool>> items = GetDataElements(_culture);                                        
                    keys = items.Keys.ToList();
                    ProcessChartData.UpdateColumns(items);
                }));
                // The history query runs on the calling thread, between the two UI-thread steps.
                ProcessData = Singleton<Triton160UiSystem>.Instance.WCF.Query.GetHistoryData(keys, dataLog.RecipeRunGuid);
                
                // The chart receives the lot name and the data back on the UI thread.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    ProcessChartData.SetInfo(dataLog.LotName);
                    ProcessChartData.UpdateData(ProcessData);
                }));

            }
        }
        /// <summary>
        /// Plain holder of four string values that nothing here reads or fills.
        /// </summary>
        public class DbSusceptorDetails
        {
            public string Time { get; set; }
            public string ItemType { get; set; }
            public string ItemData { get; set; }
            public string ItemDescription { get; set; }
        }
    }
}
