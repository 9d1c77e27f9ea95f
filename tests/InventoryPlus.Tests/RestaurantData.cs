using System;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.Threading;
using Business.Data.Common;
using InventoryPlusPlugIn;
using RestaurantOrdering;
using RestaurantOrderingService.Data;

namespace InventoryPlus.Tests
{
    /// <summary>
    /// An upgraded company database with a restaurant's rows (branch 1 unless said): categories
    /// Drinks (2) and deleted Old (3); items Tea (1, Drinks, rate 20), Soup Bowl (2, rate 90),
    /// deleted Gone (3); brokers Anil, Bala (branch 2), deleted Chitra; users waiter/pw (1) and
    /// deleted old; tables T1 (2), T2 (3), deleted Gone (4) beside the steps' Primary (1); customer Ravi (10), deleted Old (11);
    /// open orders 7 (T1: 2 Tea "1", 1 Soup) and 8 (T2: 1 Tea), billed order 9, and orders 7 (4 Soup)
    /// and 10 of branch 2.
    /// </summary>
    static class RestaurantData
    {
        public static string Create()
        {
            string path = CompanyDatabase.NewUpgradedFile();
            CompanyDatabase.Execute(path, @"
insert into Item_Category (Id, Category_name, is_deleted) values (2, 'Drinks', 0), (3, 'Old', 1);
insert into Items (Id, name, packing, code, alias, group_Id, unit, category_Id, is_deleted, photo) values
 (1, 'Tea', null, 'T', 'Chai', 1, 1, 2, 0, x'01'), (2, 'Soup', 'Bowl', null, null, 1, null, null, 0, null), (3, 'Gone', null, null, null, 1, 1, 2, 1, null);
insert into Item_rates (item_Id, price_Id, rate) values (1, 1, 20), (2, 1, 90);
insert into Brokerage (Id, name, Branch_Id, is_deleted) values (1, 'Anil', 1, 0), (2, 'Bala', 2, 0), (3, 'Chitra', 1, 1);
insert into Users (Id, Username, Password, Default_Loc_Id, is_deleted) values (1, 'waiter', 'pw', 3, 0), (2, 'old', 'x', 1, 1);
insert into Locations (Id, name, splFld1, splFld2, is_deleted) values (2, 'T1', '5', 'True', 0), (3, 'T2', null, null, 0), (4, 'Gone', null, 'TRUE', 1);
insert into Heads (Head_Id, name, Group_Id, is_deleted) values (10, 'Ravi', 18, 0), (11, 'Old', 18, 1);
insert into Estimation_header (bill_no, bill_dt, Loc_Id, Branch_Id, sales_bill_no) values
 (7, '2020-06-01 12:30:00', 2, 1, null), (8, '2020-06-01 12:40:00', 3, 1, 0), (9, '2020-06-01 11:00:00', 2, 1, 55), (7, '2020-06-01 12:05:00', 2, 2, null), (10, '2020-06-01 12:00:00', 2, 2, null);
insert into Estimation_details (bill_no, Head_Id, Item_Id, rate, qty, splFld2, Branch_Id) values
 (7, 10, 1, 20, 2, '1', 1), (7, 10, 2, 90, 1, null, 1), (8, 1, 1, 20, 1, null, 1), (9, 1, 2, 90, 1, null, 1), (7, 1, 2, 90, 4, null, 2), (10, 1, 1, 20, 1, null, 2);");
            GlobalProperty.Instance.BranchId = 1;
            return path;
        }

        /// <summary>
        /// Composes the plug-in as the host does, on a free port with the companion app beside the
        /// tests, and waits for its service.
        /// </summary>
        public static IVisualPlugin StartPlugin(string path, out IRestaurantService client)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            File.WriteAllText(typeof(RestaurantOrdering.RestaurantOrderingService).Assembly.Location + ".config",
                "<configuration><appSettings><add key=\"Port\" value=\"" + port + "\" /><add key=\"AppLocationPath\" value=\"" + folder + "\" /></appSettings></configuration>");

            var plugin = new CompositionContainer(new TypeCatalog(typeof(RestaurantOrdering.RestaurantOrderingService))).GetExportedValue<IVisualPlugin>();
            plugin.Connection = "Data Source=" + path;
            for (int i = 0; i < 100 && RestaurantOrdering.RestaurantOrderingService.InventoryPlusServer?.State != CommunicationState.Opened; i++)
            {
                Thread.Sleep(100);
            }
            client = new ChannelFactory<IRestaurantService>(new BasicHttpBinding() { MaxReceivedMessageSize = int.MaxValue },
                new EndpointAddress("http://localhost:" + port + "/Booking")).CreateChannel();
            return plugin;
        }
    }
}
