/*
 * Checks a candidate financial-year database file against the current company settings, and loads
 * items from SQLite together with their rates and units of measure. GetItemByIds reads all three
 * tables in one batch and joins rates, units and stock type onto each item in memory. getItemRate
 * picks a rate from an item's loaded rates and otherwise queries price list 1.
 * CheckValidFinancialYearFileSelected opens the chosen file and compares its company period and
 * identity with the global settings.
 */
using System.Collections.Generic;
using System.Data.SQLite;
using System;
using System.Threading.Tasks;
using System.Linq;
using Business.Data.Common;

using IDBProvider;
using Dapper;
using Business.Data;
using NLog;
using System.Data.Common;

using System.Data;

namespace InvPlusDBProvider
{
    public partial class SQLHelperInvPlus : ISqlHelper
    {
        private static NLog.Logger _logger = NLog.LogManager.GetCurrentClassLogger();

        public IEnumerable<Business.Data.Items> GetItemByIds(IEnumerable<Int64> Id)
        {
            _logger.Debug("Started GetItemByIds");
            // The ids become a comma list, so ids 3 and 7 give "in (3,7)", which all three queries
            // below share.
            var ids = string.Join(",", Id);



            IEnumerable<Business.Data.Items> items = new List<Business.Data.Items>();
            List<Business.Data.Item_rates> rates = new List<Item_rates>();
            List<Business.Data.Item_uom> uoms = new List<Item_uom>();


            // For rates and units, rowid is aliased as Id, and each unit row gets a constant '='
            // Sign column.
            string query = @"select * from Items where Id in (" + ids + ");  " +
                        @"select *, rowid as Id from Item_rates where item_Id in (" + ids + "); " +
                        @"select *,'=' as Sign, rowid as Id from Item_uom where item_Id in (" + ids + ");";

            using (var multi = DbInstnace.DbConnection.QueryMultiple(query))
            {
                // the results have to be read in the same order as 
                // they appear in the SQL.
                items = multi.Read<Business.Data.Items>().ToList();
                rates = multi.Read<Business.Data.Item_rates>().ToList();
                uoms = multi.Read<Business.Data.Item_uom>().ToList();
            }

            // Each iteration writes only its own item and only reads the shared rates, units and
            // groups.
            Parallel.ForEach(items, itm =>
            {

                itm.itemRates = rates.Where(s => s.item_Id == itm.Id).ToList();
                itm.itemUom = uoms.Where(s => s.item_Id == itm.Id).ToList();

                // A null group_Id is treated as 0, and an item with no matching group gets
                // stock_type 0.
                itm.stock_type = Business.Data.Common.GlobalProperty.Instance.ItemsGroups.Where(s => s.Id == itm.group_Id.GetValueOrDefault(0)).Select(s => s.stock_type).DefaultIfEmpty(0).FirstOrDefault();

            });

            _logger.Debug("Completed GetItemByIds");
            return items;
        }


        public Business.Data.Item_rates getItemRate(Business.Data.Items itm, long priceId)
        {

            // Expects itm.itemRates to be loaded already, as GetItemByIds does.
            Business.Data.Item_rates itemRate = itm.itemRates.Where(s => s.item_Id == itm.Id && s.price_Id == priceId).FirstOrDefault();
            if (itemRate == null)
            {
                // Falls back to price list 1 from the database, and the result is still null if
                // that row is absent too.
                long defaultPriceId = 1;
                itemRate = DbInstnace.DbConnection.Query<Business.Data.Item_rates>("select * from Item_rates where item_Id=" + itm.Id.ToString() + " and price_Id=" + defaultPriceId.ToString()).FirstOrDefault();

            }
            return itemRate;

        }

        public bool CheckValidFinancialYearFileSelected(string DbName, bool MoveToNextFy, string connectionString = "")
        {
            // -1 expects the file to hold the previous year's period and 1 the next year's.
            int fyMovingCount = -1;
            if (MoveToNextFy) fyMovingCount = 1;


            DBHelperInvPlus dbHelper = new DBHelperInvPlus();
            dbHelper.DBCompanyNamePath = DbName;

            using (var db = new SQLiteConnection(dbHelper.ConnectionString))
            {
                db.Open();
                Business.Data.company companyRow = db.Query<Business.Data.company>("select Period from company limit 1").FirstOrDefault();
                // Only the date parts are compared, so the current period shifted one year must
                // equal the file's period.
                if (Business.Data.Common.GlobalProperty.Instance.CompanySettings.Period.Date.AddYears(fyMovingCount).Date == companyRow.Period.Date)
                {


                    try
                    {
                        // Kept as its own query so that if the column is missing only this read
                        // fails and the catch handles it.
                        companyRow = db.Query<Business.Data.company>("select CompanyIdentity from company limit 1").FirstOrDefault();

                        // A file with a blank identity is accepted once its period matches.
                        if (string.IsNullOrWhiteSpace(companyRow.CompanyIdentity)) return true;

                        return companyRow.CompanyIdentity == Business.Data.Common.GlobalProperty.Instance.CompanySettings.CompanyIdentity;
                    }
                    catch
                    {
                        //Comes here if the column is not found
                    }
                    return true;
                }
            }
            // Reached only when the periods differ.
            return false;
        }

    }
}
