using System;
using System.Data;
using Torrozo.Core.RT.Log;
using Torrozo.Core.Util;

namespace Torrozo.Core.RT.DBCore
{
    /// <summary>
    /// The program's database, for SQL written by the callers.
    /// </summary>
    public static class DB
    {
        /// <summary>
        /// Runs an INSERT or UPDATE. A failure is logged, not thrown, so a recipe keeps running
        /// while the database is away.
        /// </summary>
        public static void Insert(string sql)
        {
            try
            {
                Singleton<DatabaseManager>.Instance.ExecuteNonQuery(sql);
            }
            catch (Exception ex)
            {
                LOG.Write(ex, sql);
            }
        }

        /// <summary>
        /// Runs a query, whose placeholders @p0, @p1, … take values in order; errors reach the caller.
        /// </summary>
        public static DataSet ExecuteDataset(string sql, params object[] values)
        {
            return Singleton<DatabaseManager>.Instance.ExecuteDataset(sql, values);
        }
    }
}
