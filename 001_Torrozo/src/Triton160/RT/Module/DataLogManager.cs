/*
 * Reads recipe run history from the database: the distinct recipe names started in a time window,
 * the run records that match optional recipe and lot filters, and the values of chosen columns
 * sampled during one run. Each method builds SQL text, runs it through DB.ExecuteDataset and reads
 * only the first table of the result. GetHistoryData takes a RecipeRunGuid, such as one carried by
 * the items from GetHistoryDataLogList, and looks up that run's begin and end times. It then
 * queries a per-day table whose name comes from the begin date and ModuleName.DataPump. Text
 * placed into the SQL first goes through EscapeLiteral or EscapeIdentifier.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torrozo.Core.Util;
using Torrozo.Core.RT.DBCore;
using Torrozo.Core.UI.ControlDataContext;
using Torrozo.Core.RT.Log;
using System.Data;
using Torrozo.Triton160.Common;


namespace Torrozo.Triton160.RT.Module
{
    /// <summary>
    /// Holds no state of its own; every call runs fresh queries through the shared DB
    /// connection.
    /// </summary>
    class DataLogManager : Singleton<DataLogManager>
    {
        #region Data Log

        /// <summary>
        /// Both time bounds are inclusive, and rows come back in ascending ProcessBeginTime order,
        /// so each recipe name appears once, at the position of its earliest run in the window. A
        /// null DataSet gives an empty list.
        /// </summary>
        public List<string> GetHistoryRecipeList(DateTime begin, DateTime end)
        {
            List<string> list = new List<string>();
            string sql = string.Format("SELECT * FROM \"RecipeRunHistory\" where \"ProcessBeginTime\" >= '{0}' and \"ProcessBeginTime\" <= '{1}' order by \"ProcessBeginTime\" ASC;"
                            , begin.ToString("yyyy/MM/dd HH:mm:ss.fff")
                            , end.ToString("yyyy/MM/dd HH:mm:ss.fff"));

            DataSet ds = DB.ExecuteDataset(sql);
            if (ds == null)
                return list;

            for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
            {
                string recipeName = ds.Tables[0].Rows[i]["RecipeName"].ToString();
                // Skips names already collected; for rows A, B, A the result is [A, B].
                if (!list.Contains(recipeName))
                    list.Add(recipeName);
            }

            // Values have already been copied out as strings, so emptying the DataSet's rows here
            // does not affect the returned list.
            ds.Clear();

            return list;
        }

        /// <summary>
        /// Both time bounds are inclusive. An empty or null recipeName adds no filter; otherwise
        /// the name must match exactly. lotName matches anywhere inside SusceptorId through
        /// position(...) &gt; 0, so "L12" matches "AL123". Any exception is logged, and the items
        /// built before it are returned.
        /// </summary>
        public List<DataLogItem> GetHistoryDataLogList(DateTime from, DateTime to, string recipeName, string lotName)
        {
            List<DataLogItem> list = new List<DataLogItem>();
            try
            {
                // add lot name.
                string sql = string.Format("SELECT * FROM \"RecipeRunHistory\" where \"ProcessBeginTime\" >= '{0}' and \"ProcessBeginTime\" <= '{1}' {2} {3} order by \"ProcessBeginTime\" ASC;"
                                , from.ToString("yyyy/MM/dd HH:mm:ss.fff")
                                , to.ToString("yyyy/MM/dd HH:mm:ss.fff")
                                , string.IsNullOrEmpty(recipeName) ? "" : string.Format(" and \"RecipeName\" = '{0}'", EscapeLiteral(recipeName))
                                , string.IsNullOrEmpty(lotName) ? "" : string.Format(" and position('{0}' in \"SusceptorId\") >0", EscapeLiteral(lotName)));

                DataSet ds = DB.ExecuteDataset(sql);
                if (ds == null)
                    return list;

                for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                {
                    // DBNull columns become empty strings, and times are kept as their ToString
                    // text. Several fields are read from differently named columns: LotName from
                    // SusceptorId, DataLogName from UserDefinedId and RecipeResult from
                    // SusceptorStatus.
                    list.Add(new DataLogItem()
                    {
                        RecipeRunGuid = ds.Tables[0].Rows[i]["RecipeRunGuid"] is System.DBNull ? "" : ds.Tables[0].Rows[i]["RecipeRunGuid"].ToString(),
                        ProcessBeginTime = ds.Tables[0].Rows[i]["ProcessBeginTime"] is System.DBNull ? "" : ds.Tables[0].Rows[i]["ProcessBeginTime"].ToString(),
                        ProcessEndTime = ds.Tables[0].Rows[i]["ProcessEndTime"] is System.DBNull ? "" : ds.Tables[0].Rows[i]["ProcessEndTime"].ToString(),
                        RecipeName = ds.Tables[0].Rows[i]["RecipeName"] is System.DBNull ? "" : ds.Tables[0].Rows[i]["RecipeName"].ToString(),
                        LotName = ds.Tables[0].Rows[i]["SusceptorId"] is System.DBNull ? "" : ds.Tables[0].Rows[i]["SusceptorId"].ToString(),
                        DataLogName = ds.Tables[0].Rows[i]["UserDefinedId"] is System.DBNull ? "" : ds.Tables[0].Rows[i]["UserDefinedId"].ToString(),
                        RecipeResult = ds.Tables[0].Rows[i]["SusceptorStatus"] is System.DBNull ? "" : ds.Tables[0].Rows[i]["SusceptorStatus"].ToString()
                    });
                }

                ds.Clear();
            }
            catch (Exception ex)
            {
                LOG.Write(ex);
            }
            return list;
        }

        /// <summary>
        /// Produces one item per non-time cell, so 3 rows with 2 keys give 6 items. The result is
        /// empty when the run is not found, has no begin time or has no samples. After a logged
        /// exception, the items built so far are returned.
        /// </summary>
        public List<HistoryDataItem> GetHistoryData(IEnumerable<string> keys, string recipeRunGuid)
        {
            List<HistoryDataItem> result = new List<HistoryDataItem>();
            try
            {
                string sql = string.Format("SELECT * FROM \"RecipeRunHistory\" where \"RecipeRunGuid\" = '{0}'", EscapeLiteral(recipeRunGuid));

                DataSet ds = DB.ExecuteDataset(sql);
                if (ds == null)
                    return result;

                if (ds.Tables[0].Rows.Count == 0)
                    return result;

                // If more than one row has this guid, only the first row's times are used.
                object start = ds.Tables[0].Rows[0]["ProcessBeginTime"];
                if (start is DBNull)
                {
                    LOG.Write(string.Format("{0} not set start time", recipeRunGuid));
                    return result;
                }

                DateTime processBeginTime = (DateTime)start;

                object end = ds.Tables[0].Rows[0]["ProcessEndTime"];
                if (end is DBNull)
                {
                    // A run with no end time is read up to 23:59:59.999 of its begin day, the last
                    // moment covered by that day's table.
                    end = new DateTime(processBeginTime.Year, processBeginTime.Month, processBeginTime.Day, 23, 59, 59, 999);
                }

                DateTime processEndTime = (DateTime)end;

                // Column 0 is always the time column, and each key follows in the given order as a
                // quoted column name.
                sql = "select time AS InternalTimeStamp";
                foreach (string key in keys)
                {
                    sql += "," + string.Format("\"{0}\"", EscapeIdentifier(key));
                }

                // The table name is the begin date as yyyyMMdd, then ".", then
                // ModuleName.DataPump. Time is compared as DateTime ticks, with the begin excluded
                // and the end included. At most the earliest 2000 rows are read, and only from the
                // begin day's table.
                sql += string.Format(" from \"{0}\" where time > {1} and time <= {2} order by time asc LIMIT 2000;", processBeginTime.ToString("yyyyMMdd") + "." + ModuleName.DataPump, processBeginTime.Ticks, processEndTime.Ticks);

                DataSet dataSet = DB.ExecuteDataset(sql);
                if (dataSet == null)
                    return result;
                if (dataSet.Tables.Count == 0 || dataSet.Tables[0].Rows.Count == 0)
                    return result;

                DateTime timestamp = new DateTime();
                Dictionary<int, string> dbItems = new Dictionary<int, string>();

                // Maps each column index to the name the database returned, so every item carries
                // its key's column name.
                for (int j = 0; j < dataSet.Tables[0].Columns.Count; j++)
                    dbItems.Add(j, dataSet.Tables[0].Columns[j].ColumnName);

                for (int i = 0; i < dataSet.Tables[0].Rows.Count; i++)
                {
                    System.Data.DataRow dr = dataSet.Tables[0].Rows[i];

                    for (int j = 0; j < dataSet.Tables[0].Columns.Count; j++)
                    {
                        HistoryDataItem item = new HistoryDataItem();
                        // Column 0 holds ticks as a long. It sets the timestamp shared by the
                        // remaining cells of the same row.
                        if (j == 0)// timestamp
                        {
                            timestamp = new DateTime((long)dr[j]);
                        }
                        else
                        {
                            // Null cells are stored as 0 rather than skipped, so every key appears
                            // for every row.
                            if (dr[j] is DBNull || dr[j] == null)
                            {
                                item.dateTime = timestamp;
                                item.dbName = dbItems[j];
                                item.value = 0;
                                result.Add(item);
                            }
                            else if (dr[j] is bool)
                            {
                                item.dateTime = timestamp;
                                item.dbName = dbItems[j];
                                item.value = (bool)dr[j] ? 1 : 0;
                                result.Add(item);
                            }
                            else
                            {
                                item.dateTime = timestamp;

                                item.dbName = dbItems[j];
                                // Other values are parsed from their text. A value that does not
                                // parse as a float throws, which ends the loop, and the partial
                                // result is returned.
                                item.value = float.Parse(dr[j].ToString());
                                result.Add(item);
                            }
                        }
                    }
                }

                dataSet.Clear();
            }
            catch (Exception ex)
            {
                LOG.Write(ex);
            }
            return result;
        }

        /// <summary>
        /// Doubles single quotes so the value can sit inside a '...' SQL literal, for example ab'c
        /// becomes ab''c. Null stays null, and string.Format writes it as empty.
        /// </summary>
        private static string EscapeLiteral(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Doubles double quotes so the value can sit inside a "..." quoted identifier, for example
        /// a"b becomes a""b.
        /// </summary>
        private static string EscapeIdentifier(string value)
        {
            return value == null ? null : value.Replace("\"", "\"\"");
        }
        #endregion
    }
}
