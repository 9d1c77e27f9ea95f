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
        /// <summary>
        /// Builds one sales line per purchase batch that still has closing stock in the current
        /// financial year; batches with nothing left to sell are not returned.
        /// </summary>
        public List<Sales_Ledger> getStockByBatch(Items selectedItem, List<Sales_Ledger> selectedSalesItems,
            string purchaseWhere,
            string salesWhere, string limit, string options = "")
        {
            // An empty options string limits stock to the item's default location; passing "ALL"
            // in any case removes the location filter.
            if (options == "") options = " and loc_id=" + selectedItem.default_Loc_Id;
            if (options.ToUpper() == "ALL") options = "";
            var Sales_Ledger = new List<Sales_Ledger>();

            var batchQuery = new StringBuilder();
            batchQuery.AppendLine(string.Format(SQL_Stock_by_QTY_AllBatch, string.Format(SQL_Stock_by_QTY_Amount, selectedItem.Id, GlobalProperty.Instance.FyearStart.ConvertToDbStringDateOnly(),
                GlobalProperty.Instance.FyearEnd.ConvertToDbStringDateOnly(), "CB", options)));
            _logger.Trace(batchQuery.ToString());

            foreach (Items_StockReports batchItems in DbInstnace.DbConnection.Query(batchQuery.ToString()).Select(s =>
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
                decimal? QtyToAdd = (decimal?)batchItems.Net_qty_CB;
                decimal? dblBatchRate = batchItems.rate;
                // A batch with no rate or a zero rate falls back to the item's selling rate, and
                // to zero if that is also missing.
                if ((dblBatchRate ?? 0) == 0) dblBatchRate = selectedItem.selling_rate ?? 0;
                if (selectedItem.unit != batchItems.uom)
                {
                    // When the batch unit differs from the item's base unit, a non-positive rate
                    // is replaced by the selling rate for that unit.
                    if ((batchItems.rate ?? 0) <= 0) dblBatchRate = GlobalUtil.Instance.getItemUOMSellingRate(selectedItem, batchItems.uom);
                    try
                    {
                        // Any exception from the unit rate lookup here is swallowed, so the rate
                        // already set is kept.
                        if ((dblBatchRate ?? 0) <= 0) dblBatchRate = GlobalUtil.Instance.getItemUOMSellingRate(selectedItem, batchItems.uom);
                    }
                    catch { }
                }
                // Quantity already entered on the current bill is taken off the batch, matched by
                // item, batch, unit and MRP; for example a batch closing at 10 with 3 and 2 on new
                // lines yields 5.
                if (selectedSalesItems != null && selectedSalesItems.Count(s => s.IsNewEntry == true && s.Item_Id == selectedItem.Id && s.Unique_Batch_ID == batchItems.Unique_Batch_ID && s.uom == batchItems.uom && s.mrp == (batchItems.mrp)) > 0)
                {
                    decimal bnkQty = selectedSalesItems.Where(s => s.IsNewEntry == true && s.Item_Id == selectedItem.Id && s.Unique_Batch_ID == batchItems.Unique_Batch_ID && s.uom == batchItems.uom && s.mrp == (batchItems.mrp)).Sum(s => s.qty);
                    QtyToAdd = QtyToAdd - bnkQty;
                }
                // Batches whose remaining quantity is zero or negative after the bill deduction
                // are dropped.
                if (QtyToAdd != null && QtyToAdd > 0)
                {
                    itm.Id = selectedItem.Id;
                    itm.item_name = selectedItem.name + " " + selectedItem.packing;
                    itm.batch_no = batchItems.batch_no;
                    itm.batch_dt = batchItems.batch_dt;
                    itm.mrp = batchItems.mrp;
                    itm.qty = (decimal)QtyToAdd;
                    itm.stock_qty = (decimal?)QtyToAdd;
                    itm.min_qty = selectedItem.reorder_level == null ? (decimal?)null : (decimal)selectedItem.reorder_level;
                    itm.lc = (decimal)(batchItems.lc ?? 0);
                    itm.selling_rate = (decimal)(dblBatchRate ?? 0);
                    itm.rack_no = (selectedItem.rack_no ?? "");
                    itm.expire_dt = batchItems.expire_dt;
                    itm.description = batchItems.description;
                    itm.purchase_uom = batchItems.uom;
                    itm.uom = batchItems.uom;
                    itm.Unique_Batch_ID = batchItems.Unique_Batch_ID;
                    itm.purchase_BillNo = batchItems.bill_no;
                    // The unit's decimal part becomes a numeric mask, for example "n2" for two
                    // decimals; an unknown unit gives "n0".
                    itm.unit_mask = "n" + GlobalProperty.Instance.UnitType.Where(s => s.Id == itm.uom).Select(s => s.decimal_part ?? 0f).DefaultIfEmpty(0).FirstOrDefault().ToString();
                    // An unknown unit gets an empty symbol.
                    itm.purchase_uom_symbol = GlobalProperty.Instance.UnitType.Where(s => s.Id == itm.uom).Select(s => s.symbol).DefaultIfEmpty("").FirstOrDefault();
                    itm.item = selectedItem;
                    itm.Branch_Id = SelectedBranchId; 
                    Sales_Ledger.Add(itm);
                }
            }
            return Sales_Ledger;
        }

    }
}
