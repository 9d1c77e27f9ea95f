/*
 * Builds SQLite company files for the tests, each in a fresh temp folder, by loading
 * CompanyDatabase.sql and then running the upgrade steps in the list order of Steps. It also gives
 * small Dapper helpers for running SQL and reading rows back. The static constructor sends NLog
 * errors into the shared Log, so tests clear Log before a step and inspect it afterwards. The
 * assembly attribute turns off xUnit parallel runs, because tests running at once would mix
 * entries in Log and other shared static state.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using Dapper;
using InventoryPlus;
using InvPlusDBProvider;
using NLog;
using NLog.Targets;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace InventoryPlus.Tests
{
    /// <summary>
    /// Company databases in a fresh temp folder: the schema, then upgrade steps as the application
    /// runs them. Errors the provider logs are kept in Log.
    /// </summary>
    static class CompanyDatabase
    {
        /// <summary>
        /// Keeps each logged message with its exception text, so a test can search it for words
        /// such as UNIQUE.
        /// </summary>
        public static readonly MemoryTarget Log = new MemoryTarget { Layout = "${message} ${exception}" };

        /// <summary>
        /// Upgrade indexes this list by position, so index 2 is the 1.9.0 step even though it comes
        /// after 2.7.10.
        /// </summary>
        public static readonly List<(string Version, Action<MigrateDBInvPlus, string> Run)> Steps = new List<(string, Action<MigrateDBInvPlus, string>)>
        {
            ("2.5.10", (m, v) => m.updateToVer02510(v)),
            ("2.7.10", (m, v) => m.updateToVer02710(v)),
            ("1.9.0", (m, v) => m.updateToVer1900(v)),
            ("2.0.0", (m, v) => m.updateToVer2000(v)),
            ("2.1.0", (m, v) => m.updateToVer2100(v)),
        };

        static CompanyDatabase()
        {
            var config = new NLog.Config.LoggingConfiguration();
            // Only Error and Fatal entries reach Log.
            config.AddRule(LogLevel.Error, LogLevel.Fatal, Log);
            LogManager.Configuration = config;
        }

        /// <summary>
        /// A new file holding only the schema, in a folder of its own.
        /// </summary>
        public static string NewSchemaFile(string name = "shop.ims", string folder = null)
        {
            // With no folder given, a GUID in N format names a new directory for this file.
            folder = folder ?? Path.Combine(Path.GetTempPath(), "invplus-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            string path = Path.Combine(folder, name);
            // The schema script is read from the test output folder, so it must be copied there.
            Execute(path, File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CompanyDatabase.sql")));
            return path;
        }

        /// <summary>
        /// Runs the steps from index first up to, not including, index last.
        /// </summary>
        public static void Upgrade(string path, int first = 0, int last = 5)
        {
            // One migrator, bound to this file, serves every step in the range.
            var migrate = new MigrateDBInvPlus(new DBHelperInvPlus() { DBCompanyNamePath = path });
            for (int i = first; i < last; i++)
            {
                // Example: Upgrade(path, 3, 4) runs only the 2.0.0 step.
                Steps[i].Run(migrate, Steps[i].Version);
            }
        }

        public static string NewUpgradedFile()
        {
            string path = NewSchemaFile();
            Upgrade(path);
            return path;
        }

        public static void Execute(string path, string sql, object param = null)
        {
            using (var connection = new SQLiteConnection("Data Source=" + path))
            {
                connection.Execute(sql, param);
            }
        }

        public static IEnumerable<T> Query<T>(string path, string sql)
        {
            using (var connection = new SQLiteConnection("Data Source=" + path))
            {
                // Dapper buffers the rows by default, so they are read before the connection is
                // disposed.
                return connection.Query<T>(sql);
            }
        }

        public static bool HasColumn(string path, string table, string column)
        {
            return Query<string>(path, "select name from pragma_table_info('" + table + "')").Contains(column);
        }
    }
}
