/*
 * Gives the tests a database rebuilt from Schema.sql and upgraded by DataAccess.UpgradeDataBase
 * before each test, plus small helpers that run SQL, read one value or list a table's columns.
 * Every helper opens its own connection from the "default" connection string and disposes it.
 */
using Dapper;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.SQLite;
using System.IO;
using Xunit;

// The tests share one database file and DataAccess.TournamentID.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DP900Library.Tests
{
    /// <summary>
    /// A fresh database made from Schema.sql, then upgraded the way the program starts it
    /// </summary>
    internal static class TestDatabase
    {
        /// <summary>
        /// Schema.sql and the database file are expected in the test output folder.
        /// </summary>
        private static readonly string Folder = AppDomain.CurrentDomain.BaseDirectory;

        public static void Create(bool upgrade = true)
        {
            // TournamentID is a static that outlives a test, so it is reset before the rebuild.
            DataAccess.TournamentID = 0;
            // File.Delete does nothing when the file is missing, so the first run needs no special
            // case.
            File.Delete(Path.Combine(Folder, "DP900Tests.db"));
            Execute(File.ReadAllText(Path.Combine(Folder, "Schema.sql")));
            // With upgrade false, the tables stay exactly as Schema.sql makes them.
            if (upgrade)
                DataAccess.UpgradeDataBase();
        }

        public static void Execute(string sql, object param = null)
        {
            using (SQLiteConnection connection = Connect())
                connection.Execute(sql, param);
        }

        public static T Scalar<T>(string sql)
        {
            using (SQLiteConnection connection = Connect())
                return connection.ExecuteScalar<T>(sql);
        }

        public static HashSet<string> Columns(string table)
        {
            using (SQLiteConnection connection = Connect())
                return new HashSet<string>(connection.Query<string>("SELECT name FROM pragma_table_info(@table)", new { table }));
        }

        private static SQLiteConnection Connect()
        {
            // The connection is left closed, and Dapper opens and closes it around each call.
            return new SQLiteConnection(ConfigurationManager.ConnectionStrings["default"].ConnectionString);
        }
    }
}
