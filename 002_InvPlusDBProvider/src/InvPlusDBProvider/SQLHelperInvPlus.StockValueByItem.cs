/*
 * Builds a per-unit stock summary for one item over a date range. One SQL text is assembled from a
 * template and run once: it is a single "CB" slice when the range starts at the financial-year
 * start, and otherwise an "OB" slice before fromDate joined by UNION ALL to a "CB" slice for the
 * range. The dynamic rows are mapped into Items_StockReports and grouped by unit and then by batch
 * key. Quantities and amounts are summed per transaction type, closing stock is derived and valued
 * by stock_type, and negative results are clamped to zero. For stock_type 2, each batch is
 * deep-cloned into BatchWiseStock, and the unit row holds their totals.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using Dapper;
using IDBProvider;
using Business.Data;
using Common.Utilities;
using Business.Data.Common;

namespace InvPlusDBProvider
{
    public partial class SQLHelperInvPlus : ISqlHelper
    {       
        /// <summary>
        /// Returns one report per distinct unit found in the rows, or a single zero-filled report
        /// in the item's base unit when no rows come back. The options text is passed as the fifth
        /// format argument of the SQL template. Global settings are read from
        /// GlobalProperty.Instance throughout.
        /// </summary>
        public List<Items_StockReports> getStockValueByItem(Items selectedItem, DateTime fromDate, DateTime toDate, string options = "")
        {
            // "ALL" in any letter case becomes the empty string, so the template's fifth
            // placeholder then receives nothing.
            if (options.ToUpper() == "ALL")
            {
                options = "";
            }
            var stockReports = new List<Items_StockReports>();
            var sqlCmd = new StringBuilder();
            // The template is filled by string.Format with five arguments: item id, start date,
            // end date, a slice tag ("OB" or "CB"), and options. The later filters on
            // Transaction_Type match these same two tags.
            string stockValueSql = SQL_Stock_by_QTY_Amount;
            // CompareTo equal to zero means the two DateTime values are exactly equal, including
            // any time part. Only then is there no earlier movement in the year to carry forward.
            // For example, if the year starts on day D and fromDate is D+9, the else branch builds
            // an OB slice for D..D+8 and a CB slice for D+9..toDate.
            if (fromDate.CompareTo(GlobalProperty.Instance.FyearStart) == 0)
            {

                sqlCmd.AppendLine(string.Format(stockValueSql, selectedItem.Id, fromDate.ConvertToDbStringDateOnly(), toDate.ConvertToDbStringDateOnly(), "CB", options));
            }
            else
            {
                // Each template is wrapped as a derived table aliased subq so that the two selects
                // can be joined. UNION ALL keeps duplicate rows, and this matters because every
                // row is summed later.
                sqlCmd.AppendLine(string.Format("select * from (" + stockValueSql + ") as subq", selectedItem.Id, GlobalProperty.Instance.FyearStart.ConvertToDbStringDateOnly(), fromDate.AddDays(-1).ConvertToDbStringDateOnly(), "OB", options));
                sqlCmd.AppendLine(" union all ");
                sqlCmd.AppendLine(string.Format("select * from (" + stockValueSql + ") as subq", selectedItem.Id, fromDate.ConvertToDbStringDateOnly(), toDate.ConvertToDbStringDateOnly(), "CB", options));

            }
            _logger.Trace(string.Format(sqlCmd.ToString()));
            
            // Dapper returns dynamic rows, so each column is converted explicitly. selling_rate is
            // filled from the rate column as well. A null total or null date column stays null
            // instead of failing the conversion. The TransactionType column lands in
            // Transaction_Type.
            var lstStockValueDB = DbInstnace.DbConnection.Query<dynamic>(sqlCmd.ToString()).Select(s => new Items_StockReports
            { qty = Convert.ToDecimal(s.qty), qty_free = Convert.ToDecimal(s.qty_free), lc = Convert.ToDecimal(s.lc), mrp = Convert.ToDecimal(s.mrp), rate = Convert.ToDecimal(s.rate), selling_rate = Convert.ToDecimal(s.rate),
                total = s.total == null ? null : Convert.ToDecimal(s.total), uom = s.uom, Unique_Batch_ID = s.Unique_Batch_ID, bill_no = s.bill_no,
                bill_dt = s.bill_dt == null ? null : Convert.ToDateTime(s.bill_dt), description = s.description, batch_no = s.batch_no, batch_dt = s.batch_dt == null ? null : Convert.ToDateTime(s.batch_dt), expire_dt = s.expire_dt == null ? null : Convert.ToDateTime(s.expire_dt), type = s.type, Transaction_Type = s.TransactionType
            }).ToList();
            // Rows with uom 0 are given the item's base unit so that they group and value together
            // with it.
            lstStockValueDB.Where(s => s.uom == 0).ForEachParallel(s => s.uom = selectedItem.unit);
            // For items whose stock_type is not 2, batch keys are blanked. All rows of a unit then
            // fall into one group keyed "".
            if (selectedItem.stock_type != 2)
            {
                lstStockValueDB.ForEachParallel(s => s.Unique_Batch_ID = "");
            }
            // LINQ GroupBy yields keys in the order they first appear, so units come out in row
            // order. When there are no rows, the base unit is added so the caller still gets one
            // report.
            var UomColl = lstStockValueDB.Select(s => s.uom).GroupBy(s => s).Select(s => s.First()).ToList();
            if (UomColl.Count == 0)
                UomColl.Insert(0, selectedItem.unit);
            foreach (var itmUom in UomColl)
            {
                // For items that are not stock_type 2, this holds the single key "". It is empty
                // only for the inserted base unit when no rows exist, and then the report keeps
                // the zeros set below.
                var Uniq_Batch_IDs = lstStockValueDB.Where(s => s.uom == itmUom).Select(s => s.Unique_Batch_ID).Distinct();
                List<Items_StockReports> batchReports = new List<Items_StockReports>();
                // A single object is reused for every batch of this unit, and each iteration
                // overwrites its fields. For stock_type 2 the per-batch state is kept only through
                // the clone taken at the end of each iteration.
                var stockReport = new Items_StockReports();
                stockReport.Id = selectedItem.Id;
                stockReport.fromDate = fromDate;
                stockReport.toDate = toDate;
                stockReport.Item = selectedItem.name + " " + selectedItem.packing;
                stockReport.Group = selectedItem.gpname;
                stockReport.uom = itmUom;
                // Unit symbol from the global unit list, or "" when the unit id is not there.
                stockReport.Uom_Symbol = GlobalProperty.Instance.UnitType.Where(s => s.Id == stockReport.uom).Select(s => s.symbol).DefaultIfEmpty("").First();
                stockReport.ItemInfo = selectedItem;
                // These zeros stay as the result when the batch loop below does not run.
                stockReport.qty_OB = Convert.ToDecimal(0.00);
                stockReport.amount_OB = Convert.ToDecimal(0.00);
                stockReport.qty_CB = Convert.ToDecimal(0.00);
                stockReport.amount_CB = Convert.ToDecimal(0.00);
                stockReport.Net_qty_CB = Convert.ToDecimal(0.00);

                foreach (string Unique_Batch_ID in Uniq_Batch_IDs)
                {
                    stockReport.Unique_Batch_ID = Unique_Batch_ID;
                    // Descriptive fields and rates come from the first row with this batch key and
                    // unit. The item's own lc, mrp and selling_rate are the fallback when no row
                    // matches.
                    stockReport.bill_no = lstStockValueDB.Where(s => s.Unique_Batch_ID == Unique_Batch_ID && s.uom == itmUom).Select(s => s.bill_no).DefaultIfEmpty("").FirstOrDefault();
                    stockReport.bill_dt = lstStockValueDB.Where(s => s.Unique_Batch_ID == Unique_Batch_ID && s.uom == itmUom).Select(s => s.bill_dt).DefaultIfEmpty().FirstOrDefault();
                    stockReport.description = lstStockValueDB.Where(s => s.Unique_Batch_ID == Unique_Batch_ID && s.uom == itmUom).Select(s => s.description).DefaultIfEmpty("").FirstOrDefault();
                    stockReport.lc = lstStockValueDB.Where(s => s.Unique_Batch_ID == Unique_Batch_ID && s.uom == itmUom).Select(s => s.lc).DefaultIfEmpty(selectedItem.lc ?? 0).FirstOrDefault();
                    stockReport.mrp = lstStockValueDB.Where(s => s.Unique_Batch_ID == Unique_Batch_ID && s.uom == itmUom).Select(s => s.mrp).DefaultIfEmpty(selectedItem.mrp ?? 0).FirstOrDefault();
                    stockReport.rate = lstStockValueDB.Where(s => s.Unique_Batch_ID == Unique_Batch_ID && s.uom == itmUom).Select(s => s.rate).DefaultIfEmpty(selectedItem.selling_rate ?? 0).FirstOrDefault();
                    // Batch number and dates are matched on the batch key alone, across all units.
                    stockReport.batch_no = lstStockValueDB.Where(s => s.Unique_Batch_ID == Unique_Batch_ID).Select(s => s.batch_no).DefaultIfEmpty("").FirstOrDefault();
                    stockReport.batch_dt = lstStockValueDB.Where(s => s.Unique_Batch_ID == Unique_Batch_ID).Select(s => s.batch_dt).DefaultIfEmpty().FirstOrDefault();
                    stockReport.expire_dt = lstStockValueDB.Where(s => s.Unique_Batch_ID == Unique_Batch_ID).Select(s => s.expire_dt).DefaultIfEmpty().FirstOrDefault();
                    stockReport.selling_rate = stockReport.rate;
                    // When the range starts at the year start, opening quantity is only the type
                    // "O" rows of the CB slice. Otherwise it is the net movement of the OB slice,
                    // O + P − R − S + IN − OUT + C. For example, O 10, P 5, R 1, S 3 gives 11.
                    if (fromDate.CompareTo(GlobalProperty.Instance.FyearStart) == 0)
                    {
                        stockReport.qty_OB = lstStockValueDB.Where(s => s.type == "O" && s.Unique_Batch_ID == Unique_Batch_ID && s.Transaction_Type == "CB" && s.uom == itmUom).Sum(s => s.qty ?? 0);
                        // Free quantities are computed only when both the enable and the
                        // include-in-stock settings are on.
                        if (GlobalProperty.Instance.DefaultSettings.enable_free_qty && GlobalProperty.Instance.DefaultSettings.free_qty_include_in_stock)
                            stockReport.qty_OB_free = lstStockValueDB.Where(s => s.type == "O" && s.Unique_Batch_ID == Unique_Batch_ID && s.Transaction_Type == "CB" && s.uom == itmUom).Sum(s => s.qty_free ?? 0);
                    }
                    else
                    {
                        stockReport.qty_OB = lstStockValueDB.Where(s => s.type == "O" && s.Unique_Batch_ID == Unique_Batch_ID && s.Transaction_Type == "OB" && s.uom == itmUom).Sum(s => s.qty ?? 0) +
                                             lstStockValueDB.Where(s => s.type == "P" && s.Unique_Batch_ID == Unique_Batch_ID && s.Transaction_Type == "OB" && s.uom == itmUom).Sum(s => s.qty ?? 0) -
                                             lstStockValueDB.Where(s => s.type == "R" && s.Unique_Batch_ID == Unique_Batch_ID && s.Transaction_Type == "OB" && s.uom == itmUom).Sum(s => s.qty ?? 0) -
                                             lstStockValueDB.Where(s => s.type == "S" && s.Unique_Batch_ID == Unique_Batch_ID && s.Transaction_Type == "OB" && s.uom == itmUom).Sum(s => s.qty ?? 0) +
                                             lstStockValueDB.Where(s => s.type == "IN" && s.Unique_Batch_ID == Unique_Batch_ID && s.Transaction_Type == "OB" && s.uom == itmUom).Sum(s => s.qty ?? 0) -
                                             lstStockValueDB.Where(s => s.type == "OUT" && s.Unique_Batch_ID == Unique_Batch_ID && s.Transaction_Type == "OB" && s.uom == itmUom).Sum(s => s.qty ?? 0) +
                                             lstStockValueDB.Where(s => s.type == "C" && s.Unique_Batch_ID == Unique_Batch_ID && s.Transaction_Type == "OB" && s.uom == itmUom).Sum(s => s.qty ?? 0);
                        // Same signed sum as qty_OB, applied to the free-quantity column of the OB
                        // slice.
                        if (GlobalProperty.Instance.DefaultSettings.enable_free_qty && GlobalProperty.Instance.DefaultSettings.free_qty_include_in_stock)
                        {
                            stockReport.qty_OB_free = lstStockValueDB.Where(s => s.type == "O" && s.Unique_Batch_ID == Unique_Batch_ID && s.Transaction_Type == "OB" && s.uom == itmUom).Sum(s => s.qty_free ?? 0) +
                                                 lstStockValueDB.Where(s => s.type == "P" && s.Unique_Batch_ID == Unique_Batch_ID && s.Transaction_Type == "OB" && s.uom == itmUom).Sum(s => s.qty_free ?? 0) -
                                                 lstStockValueDB.Where(s => s.type == "R" && s.Unique_Batch_ID == Unique_Batch_ID && s.Transaction_Type == "OB" && s.uom == itmUom).Sum(s => s.qty_free ?? 0) -
                                                 lstStockValueDB.Where(s => s.type == "S" && s.Unique_Batch_ID == Unique_Batch_ID && s.Transaction_Type == "OB" && s.uom == itmUom).Sum(s => s.qty_free ?? 0) +
                                                 lstStockValueDB.Where(s => s.type == "IN" && s.Unique_Batch_ID == Unique_Batch_ID && s.Transaction_Type == "OB" && s.uom == itmUom).Sum(s => s.qty_free ?? 0) -
                                                 lstStockValueDB.Where(s => s.type == "OUT" && s.Unique_Batch_ID == Unique_Batch_ID && s.Transaction_Type == "OB" && s.uom == itmUom).Sum(s => s.qty_free ?? 0) +
                                                 lstStockValueDB.Where(s => s.type == "C" && s.Unique_Batch_ID == Unique_Batch_ID && s.Transaction_Type == "OB" && s.uom == itmUom).Sum(s => s.qty_free ?? 0);
                        }

                    }

                    // Period movements come from the CB slice only, one sum per type, with null
                    // quantities counted as 0. Type "O" rows are not among these movements.
                    stockReport.qty_In = lstStockValueDB.Where(s => s.type == "IN" && s.Unique_Batch_ID == Unique_Batch_ID && s.Transaction_Type == "CB" && s.uom == itmUom).Sum(s => s.qty ?? 0);
                    stockReport.qty_Out = lstStockValueDB.Where(s => s.type == "OUT" && s.Unique_Batch_ID == Unique_Batch_ID && s.Transaction_Type == "CB" && s.uom == itmUom).Sum(s => s.qty ?? 0);
                    stockReport.qty_Purchase = lstStockValueDB.Where(s => s.type == "P" && s.Unique_Batch_ID == Unique_Batch_ID && s.Transaction_Type == "CB" && s.uom == itmUom).Sum(s => s.qty ?? 0);
                    stockReport.qty_PurchaseReturn = lstStockValueDB.Where(s => s.type == "R" && s.Unique_Batch_ID == Unique_Batch_ID && s.Transaction_Type == "CB" && s.uom == itmUom).Sum(s => s.qty ?? 0);
                    stockReport.qty_Sales = lstStockValueDB.Where(s => s.type == "S" && s.Unique_Batch_ID == Unique_Batch_ID && s.Transaction_Type == "CB" && s.uom == itmUom).Sum(s => s.qty ?? 0);
                    stockReport.qty_SalesReturn = lstStockValueDB.Where(s => s.type == "C" && s.Unique_Batch_ID == Unique_Batch_ID && s.Transaction_Type == "CB" && s.uom == itmUom).Sum(s => s.qty ?? 0);

                    // For example, OB 11, P 20, R 2, S 15, C 1, IN 0 and OUT 3 give a closing
                    // quantity of 11 + 20 − 2 − 15 + 1 + 0 − 3 = 12. Net_qty_CB starts equal to
                    // this and gains free stock below when that is enabled.
                    stockReport.qty_CB = stockReport.qty_OB + stockReport.qty_Purchase - stockReport.qty_PurchaseReturn -
                                         stockReport.qty_Sales + stockReport.qty_SalesReturn + stockReport.qty_In - stockReport.qty_Out;
                    stockReport.Net_qty_CB = stockReport.qty_CB;
                    // For stock_type 3, opening and net closing are zeroed here, and the else
                    // branch below also zeroes qty_CB. The period movements are still reported.
                    if (selectedItem.stock_type == 3)
                    {
                        stockReport.qty_OB = 0;
                        stockReport.Net_qty_CB = 0;
                    }
                    #region Stock_With_Free_Qty
                    if (selectedItem.stock_type != 3)
                    {
                        if (GlobalProperty.Instance.DefaultSettings.enable_free_qty && GlobalProperty.Instance.DefaultSettings.free_qty_include_in_stock)
                        {
                            stockReport.qty_In_free = lstStockValueDB.Where(s => s.type == "IN" && s.Unique_Batch_ID == Unique_Batch_ID && s.Transaction_Type == "CB" && s.uom == itmUom).Sum(s => s.qty_free ?? 0);
                            stockReport.qty_Out_free = lstStockValueDB.Where(s => s.type == "OUT" && s.Unique_Batch_ID == Unique_Batch_ID && s.Transaction_Type == "CB" && s.uom == itmUom).Sum(s => s.qty_free ?? 0);
                            stockReport.qty_Purchase_free = lstStockValueDB.Where(s => s.type == "P" && s.Unique_Batch_ID == Unique_Batch_ID && s.Transaction_Type == "CB" && s.uom == itmUom).Sum(s => s.qty_free ?? 0);
                            stockReport.qty_PurchaseReturn_free = lstStockValueDB.Where(s => s.type == "R" && s.Unique_Batch_ID == Unique_Batch_ID && s.Transaction_Type == "CB" && s.uom == itmUom).Sum(s => s.qty_free ?? 0);
                            stockReport.qty_Sales_free = lstStockValueDB.Where(s => s.type == "S" && s.Unique_Batch_ID == Unique_Batch_ID && s.Transaction_Type == "CB" && s.uom == itmUom).Sum(s => s.qty_free ?? 0);
                            stockReport.qty_SalesReturn_free = lstStockValueDB.Where(s => s.type == "C" && s.Unique_Batch_ID == Unique_Batch_ID && s.Transaction_Type == "CB" && s.uom == itmUom).Sum(s => s.qty_free ?? 0);

                            // Closing free quantity uses the same signed formula. Net_qty_CB is
                            // then paid plus free, so a qty_CB of 12 with qty_CB_free of 2 gives
                            // 14.
                            stockReport.qty_CB_free = (stockReport.qty_OB_free + stockReport.qty_Purchase_free - stockReport.qty_PurchaseReturn_free -
                                         stockReport.qty_Sales_free + stockReport.qty_In_free - stockReport.qty_Out_free + stockReport.qty_SalesReturn_free);
                            stockReport.Net_qty_CB = stockReport.qty_CB + stockReport.qty_CB_free;
                        }
                    }
                    else
                    {
                        stockReport.qty_CB = 0;
                        stockReport.Net_qty_CB = 0;
                    }
                    #endregion
                    // Reset for each batch, because only the stock_type 1 and 2 branches below
                    // assign amount_OB.
                    stockReport.amount_OB = Convert.ToDecimal(0.00);
                    // Amounts sum the total column of CB-slice rows per type, with a null total
                    // counted as 0.
                    stockReport.amount_Purchase = lstStockValueDB.Where(s => s.type == "P" && s.Unique_Batch_ID == Unique_Batch_ID && s.Transaction_Type == "CB" && s.uom == itmUom).Sum(s => s.total ?? 0);
                    stockReport.amount_PurchaseReturn = lstStockValueDB.Where(s => s.type == "R" && s.Unique_Batch_ID == Unique_Batch_ID && s.Transaction_Type == "CB" && s.uom == itmUom).Sum(s => s.total ?? 0);
                    stockReport.amount_Sales = lstStockValueDB.Where(s => s.type == "S" && s.Unique_Batch_ID == Unique_Batch_ID && s.Transaction_Type == "CB" && s.uom == itmUom).Sum(s => s.total ?? 0);
                    stockReport.amount_SalesReturn = lstStockValueDB.Where(s => s.type == "C" && s.Unique_Batch_ID == Unique_Batch_ID && s.Transaction_Type == "CB" && s.uom == itmUom).Sum(s => s.total ?? 0);

                    stockReport.amount_In = lstStockValueDB.Where(s => s.type == "IN" && s.Unique_Batch_ID == Unique_Batch_ID && s.Transaction_Type == "CB" && s.uom == itmUom).Sum(s => s.total ?? 0);
                    stockReport.amount_Out = lstStockValueDB.Where(s => s.type == "OUT" && s.Unique_Batch_ID == Unique_Batch_ID && s.Transaction_Type == "CB" && s.uom == itmUom).Sum(s => s.total ?? 0);

                    // Items other than stock_type 2 report the item's master selling_rate and lc,
                    // with lc taken as 0 when it is null.
                    if (selectedItem.stock_type != 2)
                    {
                        stockReport.selling_rate = selectedItem.selling_rate;
                        stockReport.lc = selectedItem.lc ?? 0;
                    }
                    // A batch is valued at its own row lc. For example, qty_OB 10, qty_OB_free 2
                    // and lc 5 give an amount_OB of 60. Net_qty_CB already includes free stock
                    // when that is enabled.
                    if (selectedItem.stock_type == 2)
                    {
                        if (itmUom == selectedItem.unit)
                        {
                            stockReport.amount_OB = (stockReport.qty_OB + (stockReport.qty_OB_free ?? 0)) * (stockReport.lc ?? 0);
                            stockReport.amount_CB = (stockReport.Net_qty_CB ?? 0) * (stockReport.lc ?? 0);
                        }
                        else
                        {
                            // For a unit other than the base unit, the selling rate is looked up
                            // for that unit. The valuation formulas stay the same.
                            stockReport.selling_rate = GlobalUtil.Instance.getItemUOMSellingRate(selectedItem, stockReport.uom);
                            stockReport.amount_OB = (stockReport.qty_OB + (stockReport.qty_OB_free ?? 0)) * (stockReport.lc ?? 0);
                            stockReport.amount_CB = stockReport.Net_qty_CB * (stockReport.lc ?? 0);
                        }

                    }
                    if (selectedItem.stock_type == 1)
                    {
                        // The valuation method is read from the StockValuationType system
                        // parameter, with "1" used when the parameter is absent.
                        string valuationType = GlobalProperty.Instance.SystemParameter.Where(s => s.SystemParameterID == (int)SystemParameters.StockValuationType).Select(s => s.Value).DefaultIfEmpty("1").First();

                        // GetStockValueForNonBatch receives the method, the item, all rows, the
                        // unit, the quantity to value, the slice tag, and whether the range starts
                        // at the year start. The opening quantity passed includes free stock.
                        stockReport.amount_OB = GetStockValueForNonBatch(Convert.ToInt32(valuationType), selectedItem, lstStockValueDB, itmUom, (stockReport.qty_OB ?? 0) + (stockReport.qty_OB_free ?? 0), "OB", fromDate.CompareTo(GlobalProperty.Instance.FyearStart) == 0);
                        stockReport.amount_CB = GetStockValueForNonBatch(Convert.ToInt32(valuationType), selectedItem, lstStockValueDB, itmUom, stockReport.Net_qty_CB ?? 0, "CB",  fromDate.CompareTo(GlobalProperty.Instance.FyearStart) == 0);
                        // For Fifo, Lifo and Average, lc is replaced by the implied unit cost,
                        // rounded to the currency's decimal places. For example, amount_CB 1200
                        // over Net_qty_CB 14 gives 85.71. The positive-quantity check avoids
                        // dividing by zero.
                        if (Convert.ToInt32(valuationType) == (int)StockValuationType.Fifo || Convert.ToInt32(valuationType) == (int)StockValuationType.Lifo || Convert.ToInt32(valuationType) == (int)StockValuationType.Average)
                        {
                            if((stockReport.Net_qty_CB ?? 0) > 0)
                                stockReport.lc = Math.Round((stockReport.amount_CB ?? 0) / (stockReport.Net_qty_CB ?? 0), GlobalProperty.Instance.CompanySettings.Currency_No_Of_DecimalPlace);

                        }

                    }
                    // Clamping happens before the clone, so batch copies and unit totals both see
                    // the clamped values. qty_CB itself is not clamped; only Net_qty_CB is.
                    if ((stockReport.amount_OB ?? 0) < 0)
                        stockReport.amount_OB = 0;
                    if ((stockReport.Net_qty_CB ?? 0) < 0)
                        stockReport.Net_qty_CB = 0;
                    if ((stockReport.amount_CB ?? 0) < 0)
                        stockReport.amount_CB = 0;
                    if (selectedItem.stock_type == 2)
                    {
                        // The clone snapshots this batch. Without it, every list entry would be
                        // the same reused object holding the last batch's figures.
                        batchReports.Add(Common.Utilities.Extensions.DeepClone<Items_StockReports>(stockReport));
                    }
                }
                // The unit row's quantities and amounts become sums over its batches. Descriptive
                // fields such as batch_no and lc keep the values of the last batch processed.
                if (selectedItem.stock_type == 2)
                {
                    stockReport.qty_OB = batchReports.Sum(s => s.qty_OB ?? 0);
                    stockReport.qty_Purchase = batchReports.Sum(s => s.qty_Purchase ?? 0);
                    stockReport.qty_PurchaseReturn = batchReports.Sum(s => s.qty_PurchaseReturn ?? 0);
                    stockReport.qty_Sales = batchReports.Sum(s => s.qty_Sales ?? 0);
                    stockReport.qty_SalesReturn = batchReports.Sum(s => s.qty_SalesReturn ?? 0);
                    stockReport.qty_In = batchReports.Sum(s => s.qty_In ?? 0);
                    stockReport.qty_Out = batchReports.Sum(s => s.qty_Out ?? 0);
                    stockReport.qty_OB_free = batchReports.Sum(s => s.qty_OB_free ?? 0);
                    stockReport.qty_Purchase_free = batchReports.Sum(s => s.qty_Purchase_free ?? 0);
                    stockReport.qty_PurchaseReturn_free = batchReports.Sum(s => s.qty_PurchaseReturn_free ?? 0);
                    stockReport.qty_Sales_free = batchReports.Sum(s => s.qty_Sales_free ?? 0);
                    stockReport.qty_SalesReturn_free = batchReports.Sum(s => s.qty_SalesReturn_free ?? 0);
                    stockReport.qty_In_free = batchReports.Sum(s => s.qty_In_free ?? 0);
                    stockReport.qty_Out_free = batchReports.Sum(s => s.qty_Out_free ?? 0);
                    stockReport.qty_CB = batchReports.Sum(s => s.qty_CB ?? 0);
                    stockReport.qty_CB_free = batchReports.Sum(s => s.qty_CB_free ?? 0);
                    stockReport.Net_qty_CB = batchReports.Sum(s => s.Net_qty_CB ?? 0);
                    stockReport.amount_OB = batchReports.Sum(s => s.amount_OB ?? 0);
                    stockReport.amount_Purchase = batchReports.Sum(s => s.amount_Purchase ?? 0);
                    stockReport.amount_PurchaseReturn = batchReports.Sum(s => s.amount_PurchaseReturn ?? 0);
                    stockReport.amount_Sales = batchReports.Sum(s => s.amount_Sales ?? 0);
                    stockReport.amount_SalesReturn = batchReports.Sum(s => s.amount_SalesReturn ?? 0);
                    stockReport.amount_In = batchReports.Sum(s => s.amount_In ?? 0);
                    stockReport.amount_Out = batchReports.Sum(s => s.amount_Out ?? 0);
                    stockReport.amount_CB = batchReports.Sum(s => s.amount_CB ?? 0);
                    // BatchWiseStock is filled only for stock_type 2 items.
                    stockReport.BatchWiseStock = new List<Items_StockReports>();
                    stockReport.BatchWiseStock.AddRange(batchReports);
                }
                // Exactly one report is added per unit in UomColl.
                stockReports.Add(stockReport);
            }
            sqlCmd = null;
            lstStockValueDB = null;
            return stockReports;
        }
    }
}
