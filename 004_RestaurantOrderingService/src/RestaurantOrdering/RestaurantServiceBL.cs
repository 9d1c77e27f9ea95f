/*
 * Reads products, categories, brokers, users, tables, customers and open orders from the database
 * through Dapper on DBHelper's shared connection. It writes item status updates on a new
 * connection. Branch-scoped queries take the current branch from GlobalProperty. Orders count as
 * open while sales_bill_no is null or 0. Saving an order writes nothing here and only raises
 * DBHelper's plugin handler.
 */
using Business.Data;
using Business.Data.Common;
using Dapper;
using InventoryPlusPlugIn;
using RestaurantOrderingService.Data;
using RestaurantOrderingService.View;
using System;
using System.Collections.Generic;
using System.Data;
using System.Dynamic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace RestaurantOrdering
{
    class RestaurantServiceBL
    {
        private static RestaurantServiceBL instance = null;
        public static RestaurantServiceBL Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new RestaurantServiceBL();
                }
                return instance;
            }
        }
        public List<Products> GetAllProducts()
        {
            // NullString is spliced in as the null-fallback function. The name becomes name plus a
            // space plus packing, trimmed, so "Tea" with a null packing gives "Tea". Unit falls
            // back to 1. The inner join drops items with no group, and the left join keeps items
            // with no category.
            var liProds = DBHelper.Instance.DbConnection.Query<Products>("select i.Id, trim((" + DBHelper.Instance.NullString + "(name,'') ||' '||  " + DBHelper.Instance.NullString + "(packing,''))) as name," + DBHelper.Instance.NullString + "(i.code,'') as code," + DBHelper.Instance.NullString + "(i.alias,'') as alias," + DBHelper.Instance.NullString + "(i.unit,1) as unit, " + DBHelper.Instance.NullString + "(ig.group_name,'') as group_name, ic.Category_name as category_name from items i inner join item_groups ig on i.group_id=ig.id left join Item_Category ic on i.category_Id=ic.Id  where i.is_deleted=0 order by i.name").ToList();
            // All rates are loaded once and matched in memory rather than queried per product.
            List<Item_rates> ItemsRatesColl = DBHelper.Instance.DbConnection.Query<Item_rates>("select * from Item_rates").ToList();

            Parallel.ForEach(liProds, objItm =>
            {
                // Each iteration writes only its own product and only reads the shared rate list.
                // An item with no rate row gets the default value of the rate type. If an item has
                // several rates, the first one returned is used, and the query sets no order.
                objItm.rate = ItemsRatesColl.Where(s => s.item_Id == objItm.Id).Select(s => s.rate).DefaultIfEmpty().FirstOrDefault();
            });
            return liProds;
        }
        public List<Item_Category> GetAllCategory()
        {
            return DBHelper.Instance.DbConnection.Query<Item_Category>("select * from Item_Category where is_deleted=0 order by Category_name").ToList();
            
        }
        public List<Brokerage> GetAllBrokers()
        {
            // GetList loads every broker row, and the branch, deletion and name ordering are then
            // applied in memory.
            return DBHelper.Instance.DbConnection.GetList<Brokerage>().Where(s => s.Branch_Id == GlobalProperty.Instance.BranchId && !(s.is_deleted)).OrderBy(s => s.name).ToList();
        }
        public List<Users> GetAllUsers()
        {
            // Only these three columns are selected, so other Users fields, including the
            // password, are left unset.
            return DBHelper.Instance.DbConnection.Query<Users>("select Id, Username,Default_Loc_Id from Users where is_deleted=0").ToList();
        }
        public List<Tables> GetAllLocations()
        {
            // The location's splFld1 becomes the table's Brokerage. ShowToAll is true only when
            // splFld2 equals "TRUE" ignoring case, so null or any other text gives false.
            return DBHelper.Instance.DbConnection.Query<Locations>("select * from Locations where is_deleted=0 order by name").Select(s => new Tables()
            {
                loc_Id = s.Id,
                TableName = s.name,
                Brokerage = s.splFld1,
                ShowToAll = string.Equals(s.splFld2, "TRUE", StringComparison.CurrentCultureIgnoreCase)
            }).ToList();
        }

        public List<Customers> GetAllCustomers()
        {
            // A null is_deleted counts as not deleted. Only heads in the listed group ids are
            // returned.
            return DBHelper.Instance.DbConnection.Query<Customers>("select h.Head_Id as Id, h.name from Heads h  where h.Group_Id in (20,43,18,31) and " + DBHelper.Instance.NullString + "(h.is_deleted,0)=0 order by h.name").ToList();
        }
        public bool ValidateLogin(string userName, string password, out long id)
        {
            // Credentials are passed as parameters and compared with the stored Password value
            // directly. If several rows match, the first is used.
            var user = DBHelper.Instance.DbConnection.Query<Users>("select * from Users where is_deleted=0 and Username=@userName and Password=@password", new { userName, password }).FirstOrDefault();
            if (user != null)
            {
                id = user.Id;
                return true;
            }
            else
            {
                id = -1;
                return false;
            }
        }
        public List<Tables> GetAllOrderedTables()
        {
            // Distinct location, bill and date triples are selected, so a location with two open
            // bills yields two table entries.
            return DBHelper.Instance.DbConnection.Query<Estimation_header>("select distinct Loc_Id, bill_no,bill_dt from Estimation_header where Branch_Id=" + GlobalProperty.Instance.BranchId + " and " + DBHelper.Instance.NullString + "(sales_bill_no,0)==0 ").Select(s => new Tables()
                {
                    loc_Id = s.Loc_Id,
                    BookedDateTime = s.bill_dt,
                    Bill_no = s.bill_no
                }).ToList();
        }
        public Estimation_header GetOrderById(long orderId)
        {
            var est = DBHelper.Instance.DbConnection.Query<Estimation_header>("select * from Estimation_header where Branch_Id=" + GlobalProperty.Instance.BranchId + " and bill_no = " + orderId).FirstOrDefault();
            // No such order in this branch gives null, with no details to load.
            if (est == null)
                return null;
            // Details are loaded only for a header that exists, with rowid aliased as id.
            est.EstimationDetails = DBHelper.Instance.DbConnection.Query<Estimation_details>("select rowid as id, Head_Id, bill_no, Item_Id,rate,qty, splFld1, splFld2 from Estimation_details where Branch_Id=" + GlobalProperty.Instance.BranchId + " and bill_no = " + orderId).ToList();
            return est;
        }

        public bool SaveOrder(Estimation_header orderDetails)
        {
            // The handler is called synchronously with the order wrapped in an ExpandoObject under
            // orderDetails and the RestaurantBooking plugin type. No row is written in this
            // method.
            if (DBHelper.Instance.EstimationTrigerParentMethodhandler != null)
            {
                dynamic objParam = new ExpandoObject();
                objParam.orderDetails = orderDetails;

                var PluginArgs = new PluginEventArgs();
                PluginArgs.pluginType = PluginType.RestaurantBooking;
                PluginArgs.param = objParam;
                DBHelper.Instance.EstimationTrigerParentMethodhandler(this, PluginArgs);
            }
            return false;
        }

        public List<Items> GetAllItems()
        {
            // Same columns and filters as GetAllProducts plus the category id and photo, which
            // the kitchen dashboard copies onto each dish, but with no rate lookup.
            return DBHelper.Instance.DbConnection.Query<Items>("select i.Id, trim((" + DBHelper.Instance.NullString + "(name,'') ||' '||  " + DBHelper.Instance.NullString + "(packing,''))) as name," + DBHelper.Instance.NullString + "(i.code,'') as code," + DBHelper.Instance.NullString + "(i.alias,'') as alias," + DBHelper.Instance.NullString + "(i.unit,1) as unit, " + DBHelper.Instance.NullString + "(ig.group_name,'') as group_name, ic.Category_name as category_name, i.category_Id, photo from items i inner join item_groups ig on i.group_id=ig.id left join Item_Category ic on i.category_Id=ic.Id  where i.is_deleted=0 order by i.name").ToList(); 
        }
        
        public List<ListOfAllOrderedProducts> GetAllOrderedItems(string condition="")
        {
            // The condition is appended verbatim after the open-order filter, so it must continue
            // the WHERE clause, for example " and ed.splFld2='x'". An empty condition returns
            // every open ordered item in the branch. The join matches detail rows to their header
            // by both bill number and branch.
            return DBHelper.Instance.DbConnection.Query<ListOfAllOrderedProducts>("select ed.rowid as Id,Item_Id,qty,eh.Loc_Id,ed.splFld1,ed.splFld2, eh.bill_no,eh.bill_dt from Estimation_details as ed inner join Estimation_header as eh on ed.bill_no=eh.bill_no and ed.Branch_Id=eh.Branch_Id where eh.Branch_Id=" + GlobalProperty.Instance.BranchId + " and " + DBHelper.Instance.NullString + "(sales_bill_no,0)==0 " + condition).ToList();
        }

        public bool UpdateStatus(List<ListOfAllOrderedProducts> itmColl)
        {
            // A new connection is opened rather than using the shared one, and the using block
            // disposes it even when the update throws.
            using (IDbConnection dbcon = DBHelper.Instance.GetNewConnection())
            {
                dbcon.Open();
                try
                {
                    StringBuilder strQry = new StringBuilder();
                    var parameters = new DynamicParameters();
                    int index = 0;

                    foreach (var itm in itmColl.ToList())
                    {
                        // Each item adds one statement with its own parameter name, so two items
                        // bind splFld2_0 and splFld2_1. Row id, bill number and branch are written
                        // into the text.
                        strQry.AppendLine("update Estimation_details set splFld2=@splFld2_" + index + " where rowid=" + Convert.ToString(itm.Id) + " and bill_no=" + itm.bill_no + " and Branch_Id=" + GlobalProperty.Instance.BranchId + "; ");
                        parameters.Add("splFld2_" + index, itm.splFld2);
                        index++;
                    }
                    // All the updates go to the database as one batch in a single call.
                    dbcon.Query(strQry.ToString(), parameters);
                }
                catch (Exception)
                {
                    throw;
                }
            }

            // True is returned whenever the batch ran without throwing. Exceptions are rethrown to
            // the caller.
            return true;
        }
    }
}
