using System;
using System.Collections.Generic;
using System.Linq;
using Torrozo.Core.UI.MVVM;

namespace Torrozo.Core.UI.ControlDataContext
{
    /// <summary>
    /// The data of a process chart: its columns and, per column, the points (time, value) to draw.
    /// A live chart appends one sample per poll and keeps the last capacity points of each column;
    /// a history chart replaces all points at once. Use it on the UI thread. PropertyChanged
    /// ("Columns", "Points", "Info") tells the chart view to draw again.
    /// </summary>
    public class ProcessDataChartDataItem : ViewModelBase
    {
        private readonly int _capacity;

        public ProcessDataChartDataItem(int capacity)
        {
            _capacity = capacity;
            Columns = new Dictionary<string, Tuple<string, string, bool>>();
            Points = new Dictionary<string, List<Tuple<DateTime, double>>>();
        }

        /// <summary>
        /// Key: the data key (dbName); value: (dbName, display name, isPressureAxis).
        /// </summary>
        public Dictionary<string, Tuple<string, string, bool>> Columns { get; private set; }

        /// <summary>
        /// Key: the data key; value: its points, oldest first.
        /// </summary>
        public Dictionary<string, List<Tuple<DateTime, double>>> Points { get; private set; }

        /// <summary>
        /// A caption for the chart, e.g. the lot name of a history run.
        /// </summary>
        public string Info { get; private set; }

        /// <summary>
        /// Sets the columns; the points of a column that stays are kept, those of a dropped column
        /// go.
        /// </summary>
        public void UpdateColumns(Dictionary<string, Tuple<string, string, bool>> columns)
        {
            Columns = new Dictionary<string, Tuple<string, string, bool>>(columns);
            foreach (string key in Points.Keys.Where(k => !columns.ContainsKey(k)).ToList())
                Points.Remove(key);
            foreach (string key in columns.Keys.Where(k => !Points.ContainsKey(k)))
                Points[key] = new List<Tuple<DateTime, double>>();
            InvokePropertyChanged("Columns");
        }

        /// <summary>
        /// Appends one sample, stamped now, to each column found in data (a live poll; null when
        /// RT was not reached). Values that are not numbers (or booleans, as 1/0) are skipped.
        /// </summary>
        public void AppendData(Dictionary<string, object> data)
        {
            if (data == null)
                return;
            DateTime now = DateTime.Now;
            foreach (KeyValuePair<string, List<Tuple<DateTime, double>>> column in Points)
            {
                object value;
                if (data.TryGetValue(column.Key, out value) && (value is IConvertible) && !(value is string))
                    Add(column.Value, now, Convert.ToDouble(value));
            }
            InvokePropertyChanged("Points");
        }

        /// <summary>
        /// Replaces all points with the logged values of a run (null: none).
        /// </summary>
        public void UpdateData(List<HistoryDataItem> data)
        {
            foreach (List<Tuple<DateTime, double>> points in Points.Values)
                points.Clear();
            if (data != null)
            {
                foreach (HistoryDataItem item in data)
                {
                    List<Tuple<DateTime, double>> points;
                    if (item.dbName != null && Points.TryGetValue(item.dbName, out points))
                        Add(points, item.dateTime, item.value);
                }
            }
            InvokePropertyChanged("Points");
        }

        public void ClearData()
        {
            foreach (List<Tuple<DateTime, double>> points in Points.Values)
                points.Clear();
            Info = null;
            InvokePropertyChanged("Points");
            InvokePropertyChanged("Info");
        }

        public void SetInfo(string info)
        {
            Info = info;
            InvokePropertyChanged("Info");
        }

        private void Add(List<Tuple<DateTime, double>> points, DateTime time, double value)
        {
            points.Add(Tuple.Create(time, value));
            if (points.Count > _capacity)
                points.RemoveAt(0);
        }
    }
}
