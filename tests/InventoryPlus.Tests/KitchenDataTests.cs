/*
 * Tests RestaurantServiceBL on a fresh restaurant database for each test, which it reaches through
 * the DBHelper.Instance singleton.
 */
using System.Linq;
using RestaurantOrdering;
using Xunit;

namespace InventoryPlus.Tests
{
    public class KitchenDataTests
    {
        static string UseNewDatabase()
        {
            string path = RestaurantData.Create();
            // Each test points the singleton at its own file, so this has to follow Create.
            DBHelper.Instance._ConnectionString = "Data Source=" + path;
            return path;
        }

        [Fact]
        public void ProductsComeWithNamesAliasPhotoAndCategory()
        {
            UseNewDatabase();

            var items = RestaurantServiceBL.Instance.GetAllItems();

            // Packing is joined to the name, a null alias comes back as an empty string, and
            // deleted item 3 is left out.
            Assert.Equal(new[] { ("Soup Bowl", "", (long?)null), ("Tea", "Chai", (long?)2) }, items.Select(s => (s.name, s.alias, s.category_Id)));
            Assert.Equal(new byte[] { 1 }, items[1].photo);
        }

        [Fact]
        public void OpenDishesOfTheBranchWithAndWithoutACondition()
        {
            UseNewDatabase();

            var all = RestaurantServiceBL.Instance.GetAllOrderedItems().OrderBy(s => s.bill_no).ThenBy(s => s.Item_Id);
            // Only branch 1 appears here. Bill 8 has sales_bill_no 0 and still counts as open,
            // while billed bill 9 and branch 2's bills are absent.
            Assert.Equal(new[] { (7L, 2L, 1L, 2m, "1"), (7L, 2L, 2L, 1m, null), (8L, 3L, 1L, 1m, null) }, all.Select(s => (s.bill_no, s.loc_Id, s.Item_Id, s.qty, s.splFld2)));

            // The condition is appended to the query, hence the leading " and" and the eh alias.
            // Table T2 (3) holds only bill 8.
            var table = RestaurantServiceBL.Instance.GetAllOrderedItems(" and eh.Loc_Id=3");
            Assert.Equal(new[] { 8L }, table.Select(s => s.bill_no));
        }

        [Fact]
        public void UpdateStatusWritesTheStatusToExactlyTheRowsGiven()
        {
            string path = UseNewDatabase();
            var bill7 = RestaurantServiceBL.Instance.GetAllOrderedItems(" and eh.bill_no=7");
            bill7.ForEach(s => s.splFld2 = "3");

            Assert.True(RestaurantServiceBL.Instance.UpdateStatus(bill7));

            var statuses = CompanyDatabase.Query<(long, long, string)>(path, "select bill_no, Branch_Id, splFld2 from Estimation_details order by bill_no, Branch_Id, Item_Id");
            // Branch 2's bill 7 keeps null, so the update matches on the branch as well as the
            // bill.
            Assert.Equal(new[] { (7L, 1L, "3"), (7L, 1L, "3"), (7L, 2L, null), (8L, 1L, null), (9L, 1L, null), (10L, 2L, null) }, statuses);
        }
    }
}
