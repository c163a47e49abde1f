using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Torrozo.Core.RT.DataCenter;
using Torrozo.Core.RT.DBCore;
using Torrozo.Core.RT.Log;
using Torrozo.Core.Util;

namespace Torrozo.Core.RT.DataCollection
{
    /// <summary>
    /// Samples the callback's live values periodically into the day's table "yyyyMMdd.&lt;Module&gt;":
    /// column time holds DateTime.Now.Ticks, each key has a double precision column named by the key
    /// (true/false as 1/0, anything that is not a number as NULL). The table and its columns are
    /// made as needed.
    /// </summary>
    public class DataCollectionManager
    {
        private IDataCollectionCallback _callback;
        private PeriodicJob _job;
        private string _table;
        private readonly HashSet<string> _columns = new HashSet<string>();

        public void Initialize(IDataCollectionCallback callback)
        {
            _callback = callback;
            _job = new PeriodicJob(callback.Period, Sample, "DataCollection", true, true);
        }

        public void Terminate()
        {
            if (_job != null)
                _job.Stop();
        }

        /// <summary>
        /// One row. A database failure is logged and the next sample tries again.
        /// </summary>
        private bool Sample()
        {
            DateTime now = DateTime.Now;
            Dictionary<string, object> values = DATA.PollData(_callback.GetKeys());
            string table = Quote(now.ToString("yyyyMMdd") + "." + _callback.Module);
            if (table != _table)
            {
                _table = table;
                _columns.Clear();
            }

            DatabaseManager db = Singleton<DatabaseManager>.Instance;
            string sql = null;
            try
            {
                List<string> added = values.Keys.Where(key => !_columns.Contains(key)).ToList();
                if (added.Count > 0)
                {
                    sql = "CREATE TABLE IF NOT EXISTS " + table + " (time bigint);"
                        + string.Concat(added.Select(key => "ALTER TABLE " + table + " ADD COLUMN IF NOT EXISTS " + Quote(key) + " double precision;"));
                    db.ExecuteNonQuery(sql);
                    _columns.UnionWith(added);
                }

                List<object> args = new List<object> { now.Ticks };
                args.AddRange(values.Values.Select(ToNumber).Cast<object>());
                sql = string.Format("INSERT INTO {0} (time{1}) VALUES (@p0{2});", table,
                    string.Concat(values.Keys.Select(key => ", " + Quote(key))),
                    string.Concat(values.Keys.Select((key, i) => ", @p" + (i + 1))));
                db.ExecuteNonQuery(sql, args.ToArray());
            }
            catch (Exception ex)
            {
                // The table may have been changed behind us: its columns are made again next time.
                _columns.Clear();
                LOG.Write(ex, sql);
            }
            return true;
        }

        private static double? ToNumber(object value)
        {
            if (value is bool)
                return (bool)value ? 1 : 0;
            double number;
            if (value != null && double.TryParse(Convert.ToString(value, CultureInfo.InvariantCulture), NumberStyles.Float, CultureInfo.InvariantCulture, out number))
                return number;
            return null;
        }

        private static string Quote(string identifier)
        {
            return "\"" + identifier.Replace("\"", "\"\"") + "\"";
        }
    }
}
