// Host example: does what the desktop application does with the restaurant plug-in.
// Usage: MONO_IOMAP=all mono RestaurantHost.exe path/to/company.ims
using System;
using System.ComponentModel.Composition.Hosting;
using System.Data.SQLite;
using System.IO;
using Business.Data.Common;
using Dapper;
using InventoryPlus;
using InventoryPlusPlugIn;
using InvPlusDBProvider;

namespace RestaurantHost
{
    static class Program
    {
        static void Main(string[] args)
        {
            string path = Path.GetFullPath(args.Length > 0 ? args[0] : "company.ims");
            if (!File.Exists(path))
            {
                CreateCompanyDatabase(path);
            }

            // A TypeCatalog: under Mono an AssemblyCatalog fails on an assembly that holds WPF types.
            var container = new CompositionContainer(new TypeCatalog(typeof(RestaurantOrdering.RestaurantOrderingService)));
            IVisualPlugin plugin = container.GetExportedValue<IVisualPlugin>();
            plugin.Connection = "Data Source=" + path;
            plugin.RaisePluginEvent += (sender, e) =>
            {
                var order = ((dynamic)e.param).orderDetails as Business.Data.Estimation_header;
                Console.WriteLine("Plug-in event " + e.pluginType + ": order " + order?.bill_no + " for table " + order?.Loc_Id + ", " + (order?.EstimationDetails?.Count ?? 0) + " lines");
            };
            GlobalProperty.Instance.BranchId = 1;
            // GetView() is not called: it makes a WPF page, and WPF does not run under Mono.
            Console.WriteLine("Plug-in " + plugin.Name + " serves http://localhost:" + ((dynamic)plugin.param).Port + "/Booking");
            Console.WriteLine("Press Enter to stop.");
            Console.ReadLine();
            plugin.Dispose();
        }

        /// <summary>
        /// A new company database: the schema, then every upgrade step in order.
        /// </summary>
        static void CreateCompanyDatabase(string path)
        {
            using (var connection = new SQLiteConnection("Data Source=" + path))
            {
                connection.Execute(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CompanyDatabase.sql")));
            }
            var migrate = new MigrateDBInvPlus(new DBHelperInvPlus() { DBCompanyNamePath = path });
            migrate.updateToVer02510("2.5.10");
            migrate.updateToVer02710("2.7.10");
            migrate.updateToVer1900("1.9.0");
            migrate.updateToVer2000("2.0.0");
            migrate.updateToVer2100("2.1.0");
        }
    }
}
