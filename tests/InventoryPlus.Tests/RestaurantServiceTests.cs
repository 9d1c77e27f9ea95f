/*
 * Starts the restaurant plug-in the way the host composes it, on a fresh database and a free port,
 * and calls its WCF service through a client channel. Disposing the plug-in at the end of each
 * using block closes the service.
 */
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using Business.Data;
using InventoryPlusPlugIn;
using RestaurantOrderingService.Data;
using Xunit;

namespace InventoryPlus.Tests
{
    public class RestaurantServiceTests
    {
        [Fact]
        public void ServiceAnswersEachOperationFromTheDatabase()
        {
            using (var plugin = RestaurantData.StartPlugin(RestaurantData.Create(), out IRestaurantService client))
            {
                Assert.Equal(new[] { PluginType.RestaurantBooking }, plugin.Extention.ToArray());
                // Deleted category Old (3) is left out.
                Assert.Equal(new[] { "Drinks", "Primary" }, client.GetAllCategory().Select(s => s.Category_name));
                Assert.Equal(new[] { ("Soup Bowl", 90m, (string)null), ("Tea", 20m, "Drinks") }, client.GetAllProducts().Select(s => (s.name, s.rate.Value, s.category_name)));
                // Bala belongs to branch 2 and Chitra is deleted, which leaves only Anil.
                Assert.Equal(new[] { "Anil" }, client.GetAllBrokers().Select(s => s.name));
                Assert.Equal(new[] { ("waiter", (long?)3) }, client.GetAllUsers().Select(s => (s.Username, s.Default_Loc_Id)));
                // splFld1 comes back as Brokerage and splFld2 "True" as ShowToAll. Deleted table
                // Gone is left out even though its flag is set.
                Assert.Equal(new[] { (1L, "Primary", null, false), (2L, "T1", "5", true), (3L, "T2", null, false) }, client.GetAllLocations().Select(s => (s.loc_Id, s.TableName, s.Brokerage, s.ShowToAll)));
                Assert.Equal(new[] { (1L, "Cash"), (10L, "Ravi") }, client.GetAllCustomers().Select(s => (s.Id, s.name)));
                // Sorted here, because the order of the service's results is not asserted.
                Assert.Equal(new[] { (2L, 7L), (3L, 8L) }, client.GetAllOrderedTables().Select(s => (s.loc_Id, s.Bill_no)).OrderBy(s => s.Item2));
                var order = client.GetOrderById(7);
                Assert.Equal((2L, 2), (order.Loc_Id, order.EstimationDetails.Count));
                // This is bill 7 of branch 1, not branch 2's bill 7 with 4 Soup.
                Assert.Equal(new[] { (1L, 2m, "1"), (2L, 1m, null) }, order.EstimationDetails.Select(s => (s.Item_Id, s.qty, s.splFld2)));
                // Bill 10 exists only in branch 2.
                Assert.Null(client.GetOrderById(10));
                Assert.True(client.ValidateLogin("waiter", "pw", out long id));
                Assert.Equal(1, id);
            }
        }

        [Fact]
        public void ValidateLoginRefusesAWrongPassword()
        {
            using (RestaurantData.StartPlugin(RestaurantData.Create(), out IRestaurantService client))
            {
                // PW differs from the stored password only in case and is refused. A refusal sets
                // the id to -1.
                Assert.False(client.ValidateLogin("waiter", "PW", out long id));
                Assert.Equal(-1, id);
                Assert.False(client.ValidateLogin("old", "x", out id));
            }
        }

        [Fact]
        public void SaveOrderHandsTheOrderToTheHostAndAnswersFalse()
        {
            using (var plugin = RestaurantData.StartPlugin(RestaurantData.Create(), out IRestaurantService client))
            {
                var raised = new List<PluginEventArgs>();
                plugin.RaisePluginEvent += (sender, e) => raised.Add(e);

                Assert.False(client.SaveOrder(new Estimation_header() { bill_no = 12, Loc_Id = 2, EstimationDetails = new List<Estimation_details>() { new Estimation_details() { Item_Id = 1, qty = 3 } } }));

                Assert.Equal(PluginType.RestaurantBooking, raised.Single().pluginType);
                // The type of param is not known here, so dynamic is used to read its orderDetails
                // property.
                Estimation_header sent = ((dynamic)raised[0].param).orderDetails;
                Assert.Equal((12L, 2L, 3m), (sent.bill_no, sent.Loc_Id, sent.EstimationDetails.Single().qty));
            }
        }

        [Fact]
        public void DisposeClosesTheServiceAndEndsTheCompanion()
        {
            var plugin = (RestaurantOrdering.RestaurantOrderingService)RestaurantData.StartPlugin(RestaurantData.Create(), out IRestaurantService client);
            // Waits up to 5 seconds (50 × 100 ms) for the companion process to start.
            for (int i = 0; i < 50 && plugin.orderSystemProcess == null; i++)
            {
                System.Threading.Thread.Sleep(100);
            }
            var companion = plugin.orderSystemProcess;
            Assert.False(companion.HasExited);

            plugin.Dispose();

            Assert.True(companion.WaitForExit(5000));
            // After Dispose nothing listens on the port, so the call cannot reach the endpoint.
            Assert.Throws<EndpointNotFoundException>(() => client.GetAllUsers());
        }
    }
}
