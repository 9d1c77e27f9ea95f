/*
 * Builds the list of sellable batch lines for one item. It runs a closing-stock query for the
 * current financial year and converts each returned row into a stock-report record. Each batch
 * that still has quantity left becomes a sales ledger line. Quantity already placed on new lines
 * of the current bill for the same batch, unit and MRP is subtracted, so a batch fully used on the
 * bill is left out.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using Business.Data;
using Business.Data.Common;
using Common.Utilities;
using Dapper;
using IDBProvider;
using NLog;
using System.Text;

namespace InvPlusDBProvider
{
    public partial class SQLHelperInvPlus : ISqlHelper
    {
        public List<Sales_Ledger> getStockByBatch(Items selectedItem, List<Sales_Ledger> selectedSalesItems,
            string purchaseWhere,
            string salesWhere, string limit, string options = "")
        {
            // With no options, only the item's default location is queried; "ALL" in any case
            // removes the location filter, and any other text is appended to the query as given.
            if (options == "") options = " and loc_id=" + selectedItem.default_Loc_Id;
            if (options.ToUpper() == "ALL") options = "";
            var batchLines = new List<Sales_Ledger>();

            var batchQuery = new StringBuilder();
            // The inner amount query is formatted first from the item id, the year start and end
            // dates, "CB" and the options text, and the result is then placed into the all-batch
            // query.
            batchQuery.AppendLine(string.Format(SQL_Stock_by_QTY_AllBatch, string.Format(SQL_Stock_by_QTY_Amount, selectedItem.Id, GlobalProperty.Instance.FyearStart.ConvertToDbStringDateOnly(),
                GlobalProperty.Instance.FyearEnd.ConvertToDbStringDateOnly(), "CB", options)));
            _logger.Trace(batchQuery.ToString());

            // Dapper returns dynamic rows, so each column is converted explicitly, and the date
            // columns stay null when the database value is null.
            foreach (Items_StockReports batch in DbInstnace.DbConnection.Query(batchQuery.ToString()).Select(s =>
             {
                 return new Items_StockReports
                 {
                     Net_qty_CB = Convert.ToDecimal(s.Net_qty_CB),
                     lc = Convert.ToDecimal(s.lc),
                     mrp = Convert.ToDecimal(s.mrp),
                     rate = Convert.ToDecimal(s.rate),
                     uom = s.uom,
                     Unique_Batch_ID = s.Unique_Batch_ID,
                     bill_no = s.bill_no,
                     bill_dt = s.bill_dt == null ? (DateTime?)null : Convert.ToDateTime(s.bill_dt),
                     description = s.description,
                     batch_no = s.batch_no,
                     batch_dt = s.batch_dt == null ? (DateTime?)null : Convert.ToDateTime(s.batch_dt),
                     expire_dt = s.expire_dt == null ? (DateTime?)null : Convert.ToDateTime(s.expire_dt)
                 };
             }).ToList())
            {
                var itm = new Sales_Ledger();
                decimal? qtyToAdd = batch.Net_qty_CB;
                decimal? batchRate = batch.rate;
                // A missing or zero batch rate falls back to the item's selling rate, or 0 when
                // the item has none.
                if ((batchRate ?? 0) == 0) batchRate = selectedItem.selling_rate ?? 0;
                if (selectedItem.unit != batch.uom)
                {
                    // When the batch's own rate is zero or negative, the unit-specific selling
                    // rate replaces the fallback set above.
                    if ((batch.rate ?? 0) <= 0) batchRate = GlobalUtil.Instance.getItemUOMSellingRate(selectedItem, batch.uom);
                    try
                    {
                        // This lookup runs again only if the rate is still not positive; an
                        // exception here keeps the current rate.
                        if ((batchRate ?? 0) <= 0) batchRate = GlobalUtil.Instance.getItemUOMSellingRate(selectedItem, batch.uom);
                    }
                    catch { }
                }
                // For example, with a batch net quantity of 10 and new bill lines of 4 and 3 for
                // the same batch, unit and MRP, 3 remains to offer.
                if (selectedSalesItems != null && selectedSalesItems.Count(s => s.IsNewEntry == true && s.Item_Id == selectedItem.Id && s.Unique_Batch_ID == batch.Unique_Batch_ID && s.uom == batch.uom && s.mrp == batch.mrp) > 0)
                {
                    decimal qtyOnBill = selectedSalesItems.Where(s => s.IsNewEntry == true && s.Item_Id == selectedItem.Id && s.Unique_Batch_ID == batch.Unique_Batch_ID && s.uom == batch.uom && s.mrp == batch.mrp).Sum(s => s.qty);
                    qtyToAdd = qtyToAdd - qtyOnBill;
                }
                // A null, zero or negative remaining quantity produces no line.
                if (qtyToAdd != null && qtyToAdd > 0)
                {
                    itm.Id = selectedItem.Id;
                    itm.item_name = selectedItem.name + " " + selectedItem.packing;
                    itm.batch_no = batch.batch_no;
                    itm.batch_dt = batch.batch_dt;
                    itm.mrp = batch.mrp;
                    itm.qty = (decimal)qtyToAdd;
                    itm.stock_qty = qtyToAdd;
                    itm.min_qty = selectedItem.reorder_level;
                    itm.lc = batch.lc ?? 0;
                    itm.selling_rate = batchRate ?? 0;
                    itm.rack_no = selectedItem.rack_no ?? "";
                    itm.expire_dt = batch.expire_dt;
                    itm.description = batch.description;
                    itm.purchase_uom = batch.uom;
                    itm.uom = batch.uom;
                    itm.Unique_Batch_ID = batch.Unique_Batch_ID;
                    itm.purchase_BillNo = batch.bill_no;
                    // The mask is "n" plus the decimal part of the batch's unit type, so a decimal
                    // part of 2 gives "n2" and an unknown unit gives "n0".
                    itm.unit_mask = "n" + GlobalProperty.Instance.UnitType.Where(s => s.Id == itm.uom).Select(s => s.decimal_part ?? 0f).DefaultIfEmpty(0).FirstOrDefault().ToString();
                    // An unknown unit gives an empty symbol.
                    itm.purchase_uom_symbol = GlobalProperty.Instance.UnitType.Where(s => s.Id == itm.uom).Select(s => s.symbol).DefaultIfEmpty("").FirstOrDefault();
                    itm.item = selectedItem;
                    itm.Branch_Id = SelectedBranchId; 
                    batchLines.Add(itm);
                }
            }
            return batchLines;
        }

    }
}
