using System;
using System.Data;
using System.IO;
using Npgsql;

namespace Torrozo.Core.RT.DBCore
{
    /// <summary>
    /// The PostgreSQL database of the program. Each call opens a pooled connection of its own, so
    /// callers on any thread share the pool.
    /// </summary>
    public class DatabaseManager
    {
        private string _connectionString;

        /// <summary>
        /// Creates the database databaseName when the server lacks it (connectionString may name
        /// any database, or none), then runs the update script, which must be safe to run on
        /// every start.
        /// </summary>
        public void Initialize(string connectionString, string databaseName, string sqlUpdateFile)
        {
            // Commands never join an ambient transaction: under Mono, opening a WCF host or channel
            // leaves one on the thread, which would keep everything that thread writes uncommitted.
            NpgsqlConnectionStringBuilder builder = new NpgsqlConnectionStringBuilder(connectionString) { Database = "postgres", Enlist = false };
            using (NpgsqlConnection connection = new NpgsqlConnection(builder.ConnectionString))
            {
                connection.Open();
                using (NpgsqlCommand command = new NpgsqlCommand("SELECT 1 FROM pg_database WHERE datname = @name", connection))
                {
                    command.Parameters.AddWithValue("name", databaseName);
                    if (command.ExecuteScalar() == null)
                    {
                        command.CommandText = "CREATE DATABASE \"" + databaseName.Replace("\"", "\"\"") + "\"";
                        command.ExecuteNonQuery();
                    }
                }
            }

            builder.Database = databaseName;
            _connectionString = builder.ConnectionString;
            ExecuteNonQuery(File.ReadAllText(sqlUpdateFile));
        }

        public void Terminate()
        {
            NpgsqlConnection.ClearAllPools();
        }

        /// <summary>
        /// Runs sql, whose placeholders @p0, @p1, … take values in order (null is SQL NULL).
        /// Returns the number of rows changed. Errors are thrown.
        /// </summary>
        public int ExecuteNonQuery(string sql, params object[] values)
        {
            using (NpgsqlConnection connection = new NpgsqlConnection(_connectionString))
            using (NpgsqlCommand command = new NpgsqlCommand(sql, connection))
            {
                for (int i = 0; i < values.Length; i++)
                    command.Parameters.AddWithValue("p" + i, values[i] ?? DBNull.Value);
                connection.Open();
                return command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// The rows of sql in Tables[0] (one table per statement); placeholders as in
        /// ExecuteNonQuery. Errors are thrown.
        /// </summary>
        public DataSet ExecuteDataset(string sql, params object[] values)
        {
            using (NpgsqlConnection connection = new NpgsqlConnection(_connectionString))
            using (NpgsqlDataAdapter adapter = new NpgsqlDataAdapter(sql, connection))
            {
                for (int i = 0; i < values.Length; i++)
                    adapter.SelectCommand.Parameters.AddWithValue("p" + i, values[i] ?? DBNull.Value);
                DataSet ds = new DataSet();
                adapter.Fill(ds);
                return ds;
            }
        }
    }
}
