/*
 * Computes two figures for the inventory database provider: the value of a non-batch item's stock
 * under the chosen valuation method, and a ledger head's credit and debit totals for the financial
 * year. Stock valuation filters the caller's report rows by unit and row type, then either walks
 * them in date order or sums them, depending on the method. The ledger balance builds one SQL
 * statement from the shared trader transaction templates and runs it alongside an optional special
 * extract on a second task. It then adds the two results and passes the sum to the balance
 * helpers.
 */
using Business.Data;
using Business.Data.Common;
using Common.Utilities;
using Dapper;
using IDBProvider;
using NLog;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace InvPlusDBProvider
{
    public partial class SQLHelperInvPlus : ISqlHelper
    {
        /// <summary>
        /// Only Fifo, Lifo, Average and Standard produce a value, and any other valuation type
        /// returns zero. Only rows of type O, P, C and IN in the requested unit are priced.
        /// </summary>
        private decimal GetStockValueForNonBatch(int valuationType, Items selectedItem, List<Items_StockReports> result, long uom, decimal stockQty, string transactionType, bool fullExtract)
        {

            decimal closStkValue = 0;
            if (valuationType == (int)StockValuationType.Fifo || valuationType == (int)StockValuationType.Lifo)
            {
                // Rows are sorted oldest first. Closing rows (O with CB) always count as opening
                // stock here, and OB rows count only when this is not a full extract.
                result = result.Where(s => s.uom == uom && ((s.type == "O" && s.Transaction_Type == "CB") || (!fullExtract && s.Transaction_Type == "OB") || s.type == "P" || s.type == "C" || s.type == "IN")).OrderBy(s => s.bill_dt).ToList();
                // For an opening balance taken from a full extract, only the closing rows are
                // kept, so purchases and other movements drop out.
                if (transactionType == "OB" && fullExtract)
                    result = result.Where(s => s.type == "O" && s.Transaction_Type == "CB").ToList();

                if (transactionType == "OB" && !fullExtract)
                    result = result.Where(s => s.Transaction_Type == "OB").ToList();
                if (valuationType == (int)StockValuationType.Lifo)
                {
                    // Reversing the order makes the walk below consume the newest rows first, so
                    // Lifo values the remaining stock at the oldest costs.
                    result = result.OrderByDescending(s => s.bill_dt).ToList();
                }

                result = result.Where(s => s.type == "O" || s.type == "P" || s.type == "C" || s.type == "IN").ToList();

                var totalQty = result.Sum(s => s.qty ?? 0);
                if (GlobalProperty.Instance.DefaultSettings.enable_free_qty && GlobalProperty.Instance.DefaultSettings.free_qty_include_in_stock)
                    totalQty += result.Sum(s => s.qty_free ?? 0);

                // stockBalQty starts as the quantity that has left stock, and the walk skips that
                // much before valuing anything.
                decimal stockBalQty = totalQty - stockQty;
                foreach (var item in result)
                {
                    decimal qty = item.qty ?? 0;
                    if (GlobalProperty.Instance.DefaultSettings.enable_free_qty && GlobalProperty.Instance.DefaultSettings.free_qty_include_in_stock)
                        qty += item.qty_free ?? 0;
                    stockBalQty = stockBalQty - qty;
                    // Once the skipped quantity is used up, the part of this row beyond it is
                    // valued at the row's cost. Example: rows of 10 at 5 then 10 at 6 with
                    // stockQty 15 give stockBalQty 5, so 5 units at 5 plus 10 at 6 make 85. If
                    // stockQty exceeds the rows' total, the excess is priced at the first row's
                    // cost.
                    if (stockBalQty < 0)
                    {
                        closStkValue += (item.lc ?? 0) * Math.Abs(stockBalQty);
                        stockBalQty = 0;
                    }
                }
            }

            if (valuationType == (int)StockValuationType.Average)
            {
                // For an opening balance the opening rows of type O are kept too, so that the
                // OB-only filter below still has them when there is no full extract.
                result = result.Where(s => s.uom == uom && ((s.type == "O" && (s.Transaction_Type == "CB" || transactionType == "OB")) || s.type == "P" || s.type == "C" || s.type == "IN")).ToList();

                // As in the Fifo and Lifo branch, a full-extract opening balance keeps only the
                // closing rows.
                if (transactionType == "OB" && fullExtract)
                    result = result.Where(s => s.type == "O" && s.Transaction_Type == "CB").ToList();

                if (transactionType == "OB" && !fullExtract)
                    result = result.Where(s => s.Transaction_Type == "OB").ToList();

                result = result.Where(s => s.type == "O" || s.type == "P" || s.type == "C" || s.type == "IN").ToList();
                foreach (var item in result)
                {
                    decimal qty = item.qty ?? 0;
                    if (GlobalProperty.Instance.DefaultSettings.enable_free_qty && GlobalProperty.Instance.DefaultSettings.free_qty_include_in_stock)
                        qty += item.qty_free ?? 0;
                    // The value here is the total cost of every kept row, and it is used only to
                    // derive the average rate below.
                    closStkValue += (item.lc ?? 0) * qty;
                }
                var totalQty = result.Sum(s => s.qty ?? 0);
                if (GlobalProperty.Instance.DefaultSettings.enable_free_qty && GlobalProperty.Instance.DefaultSettings.free_qty_include_in_stock)
                    totalQty += result.Sum(s => s.qty_free ?? 0);
                decimal avgRate = 0;
                // A zero or negative value or quantity leaves the rate at zero, which also avoids
                // dividing by zero. Example: rows of 10 at 5 and 10 at 6 give 110 over 20, a rate
                // of 5.5, so stockQty 15 is worth 82.5.
                if (closStkValue > 0 && totalQty > 0)
                {
                    avgRate = Math.Round((closStkValue / totalQty), GlobalProperty.Instance.CompanySettings.Currency_No_Of_DecimalPlace);
                }
                closStkValue = stockQty * avgRate;
            }

            if (valuationType == (int)StockValuationType.Standard)
            {
                // Standard ignores the rows and prices the stock at the item's own cost.
                return stockQty * (selectedItem.lc ?? 0);
            }
            return closStkValue;
        }
    

        /// <summary>
        /// Returns the head's balance for the current financial year, built from opening rows and
        /// the year's transactions, plus any special extract for configured groups.
        /// </summary>
        public General_Ledger getLedgerBalance(Heads head)
        {
            string condition = "";
            // The branch filter is added only when the company has more than one branch, and the
            // branch id is appended directly into the SQL text.
            if (GlobalProperty.Instance.BranchInfo.Count() > 1)
            {
                condition = " and branch_id =" + SelectedBranchId;
            }

            StringBuilder stringBuilder = new StringBuilder();
            if (head.Group_Id == GlobalProperty.Instance.CashAccount)
            {
                // Cash accounts take their transactions other than J from the trader queries. J
                // vouchers are read from cashbook instead, so they are not counted twice; their
                // columns follow the first select's order, credit then debit.
                stringBuilder.AppendLine(" select ifnull(sum(credit),0) as credit, ifnull(sum(debit),0) as debit from ( " +
                   "select  ifnull(sum(credit),0) as credit, ifnull(sum(debit),0) as debit from ("); 
                stringBuilder.AppendLine(string.Format(SQLTraderTransactionOB, head.Head_Id, condition));
                stringBuilder.AppendLine("   union all ");
                // SQLTraderTransaction takes the head id, the year's start and end dates, an extra
                // clause and the branch condition, in that order.
                stringBuilder.AppendLine(string.Format(SQLTraderTransaction,
                    head.Head_Id, GlobalProperty.Instance.FyearStart.ConvertToDbStringDateOnly(), GlobalProperty.Instance.FyearEnd.ConvertToDbStringDateOnly(), " and Head_Id=-1 ", condition) + ") where vratype != 'J'");

                stringBuilder.AppendLine("   union all ");
                // Cashbook J rows use the same year range and branch condition, so they cover the
                // same span as the trader rows.
                stringBuilder.AppendLine(string.Format("select sum(credit) as credit,sum(debit) as debit from cashbook where Head_Id={0} and vratype='J' and date(date) between date('{1}') and  date('{2}') {3}", head.Head_Id, GlobalProperty.Instance.FyearStart.ConvertToDbStringDateOnly(), GlobalProperty.Instance.FyearEnd.ConvertToDbStringDateOnly(), condition));
                stringBuilder.AppendLine("  ) ");

            }
            else
            {
                stringBuilder.AppendLine(" select ifnull(sum(credit),0) as credit, ifnull(sum(debit),0) as debit from ( ");
                stringBuilder.AppendLine(string.Format(SQLTraderTransactionOB, head.Head_Id, condition));
                stringBuilder.AppendLine("   union all "); 
                // For other heads the ledger id clause is removed from the template text before
                // formatting, and no extra clause is passed.
                stringBuilder.AppendLine(string.Format(SQLTraderTransaction.Replace("and pm.ledger_id={0}", ""),
                    head.Head_Id, GlobalProperty.Instance.FyearStart.ConvertToDbStringDateOnly(), GlobalProperty.Instance.FyearEnd.ConvertToDbStringDateOnly(), "", condition));
                stringBuilder.AppendLine("  ) ");
            }

            _logger.Trace(string.Format(stringBuilder.ToString()));
            General_Ledger result = new General_Ledger() { credit = 0, debit = 0 };
            // The main query and the special extract run on separate tasks, and each writes only
            // its own result object. WaitAll must finish before either object is read.
            var mainQueryTask = Task.Factory.StartNew(() =>
            {
                result = DbInstnace.DbConnection.Query<General_Ledger>(stringBuilder.ToString()).FirstOrDefault();
            });
            General_Ledger resultSpl = new General_Ledger() { credit = 0, debit = 0 };
            var extractTask = Task.Factory.StartNew(() =>
            {
                // The extract runs only when the head's group id appears in the configured
                // extraction list; otherwise resultSpl stays at zero.
                if (GlobalProperty.Instance.LedgerExtractonFromTransactions.Contains(head.Group_Id.ToString()))
                {
                    var extractLines = getSpecialLedgerExtract(head, GlobalProperty.Instance.FyearStart, GlobalProperty.Instance.FyearEnd);
                    resultSpl.credit = extractLines.Sum(s => s.credit);
                    resultSpl.debit = extractLines.Sum(s => s.debit);
                    extractLines = null;
                }

            });
            Task.WaitAll(mainQueryTask, extractTask);
            result.credit = result.credit + resultSpl.credit;
            result.debit = result.debit + resultSpl.debit;

            if (head.Group_Id == GlobalProperty.Instance.CashAccount)
            {
                result = GlobalUtil.Instance.GetBalanceCash(result);
            }
            else
            {
                result = GlobalUtil.Instance.GetBalance(result);
            }
            // Head_Id is set after the helper call, so it lands on whatever object the helper
            // returns.
            result.Head_Id = head.Head_Id;
            resultSpl = null; 
            return result;

        }

       
    }
}
