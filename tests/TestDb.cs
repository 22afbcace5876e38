/*
 * Helpers that give tests their connection string and run single SQL statements. Each call opens
 * and disposes its own connection, so no transaction spans calls.
 */
using System;
using MySql.Data.MySqlClient;

namespace tableload.Tests
{
    /// <summary>
    /// The test database: TABLELOAD_DB, or the etterem database that .ci/run loads on this machine.
    /// </summary>
    static class TestDb
    {
        /// <summary>
        /// The TABLELOAD_DB environment variable overrides the built-in local default.
        /// </summary>
        public static readonly string Kapcsolat = Environment.GetEnvironmentVariable("TABLELOAD_DB")
            ?? "server=localhost;port=3306;uid=tableload;pwd=tableload;database=etterem";

        public static void Vegrehajt(string sql)
        {
            using (MySqlConnection db = new MySqlConnection(Kapcsolat))
            {
                db.Open();
                using (MySqlCommand cmd = new MySqlCommand(sql, db)) cmd.ExecuteNonQuery();
            }
        }

        public static object Ertek(string sql)
        {
            using (MySqlConnection db = new MySqlConnection(Kapcsolat))
            {
                db.Open();
                // ExecuteScalar returns only the first column of the first row.
                using (MySqlCommand cmd = new MySqlCommand(sql, db)) return cmd.ExecuteScalar();
            }
        }
    }
}
