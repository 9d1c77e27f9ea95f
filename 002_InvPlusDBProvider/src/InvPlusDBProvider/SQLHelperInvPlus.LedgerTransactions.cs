/*
 * Reads one account head's ledger for a date range and returns General_Ledger rows ready for
 * display, with labels and running balances. When the range starts on the financial-year start,
 * the stored opening balance and the year's rows come from one union query. Otherwise a first
 * statement sums the opening balance and every row before fromDate into one opening row, and a
 * second statement lists the period's rows. Groups listed in LedgerExtractonFromTransactions also
 * get rows from getSpecialLedgerExtract. All rows then get head details, zero for null amounts and
 * a type label before the cash or general running-balance helper runs.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using IDBProvider;
using Common.Utilities;
using Dapper;
using System.Text;
using Business.Data;
using Business.Data.Common;
using LocalResources;

namespace InvPlusDBProvider
{
    public partial class SQLHelperInvPlus : ISqlHelper
    {

      
        
        /// <summary>
        /// fromDate and toDate are compared and formatted as dates only, except in the check
        /// against FyearStart, which compares the full value.
        /// </summary>
        public List<General_Ledger> getLedgerTransactions(Heads head, DateTime fromDate, DateTime toDate)
        {

            string filter = "";
            // The branch condition is added only when more than one branch exists, so a
            // single-branch setup reads every row regardless of branch_id. It fills placeholder
            // {4} of SQLTraderTransaction and {1} of SQLTraderTransactionOB.
            if (GlobalProperty.Instance.BranchInfo.Count() > 1) { filter = " and branch_id =" + SelectedBranchId.ToString(); }
            StringBuilder sbsqlTrans = new StringBuilder();
            List<General_Ledger> results = new List<General_Ledger>();
            // Exact match with the year start means there is nothing before the range to roll up.
            // For example, a range from day 1 of the year returns the stored opening rows plus
            // rows up to toDate. A range from day 40 takes the else branch, where days 1 to 39 are
            // summed into the opening row.
            if (fromDate.CompareTo(GlobalProperty.Instance.FyearStart) == 0)
            {
                sbsqlTrans.AppendLine(string.Format(SQLTraderTransactionOB, head.Head_Id, filter));

                sbsqlTrans.AppendLine("   union all ");
                // Non-cash heads drop the pm.ledger_id condition and pass an empty {3}. Cash heads
                // keep that condition and pass " and Head_Id=-1 " as {3}.
                if (head.Group_Id != GlobalProperty.Instance.CashAccount)
                {
                    sbsqlTrans.AppendLine(string.Format(
                        SQLTraderTransaction.Replace("and pm.ledger_id={0}", ""), head.Head_Id,
                        GlobalProperty.Instance.FyearStart.ConvertToDbStringDateOnly(),
                        toDate.Date.ConvertToDbStringDateOnly(), "",
                        filter));
                }
                else
                {
                    sbsqlTrans.AppendLine(string.Format(
                        SQLTraderTransaction, head.Head_Id, GlobalProperty.Instance.FyearStart.ConvertToDbStringDateOnly(),
                        toDate.Date.ConvertToDbStringDateOnly(), " and Head_Id=-1 ", filter));
                }
                _logger.Trace(string.Format(sbsqlTrans.ToString()));
                // Columns come back as dynamic values and are converted one by one. A null credit
                // or debit column would make Convert.ToDecimal give 0 here.
                results = DbInstnace.DbConnection.Query(sbsqlTrans.ToString()).Select(
                    s => new General_Ledger
                    {
                        particular = s.particular,
                        credit = Convert.ToDecimal(s.credit),
                        debit = Convert.ToDecimal(s.debit),
                        date = Convert.ToDateTime(s.date),
                        Head_Id = Convert.ToInt64(s.Head_Id),
                        Branch_Id = Convert.ToInt64(s.Branch_Id),
                        vrano = s.vrano,
                        vratype = s.vratype
                    }
                    ).ToList();

                if (GlobalProperty.Instance.LedgerExtractonFromTransactions.Contains(head.Group_Id.ToString()))
                {
                    List<General_Ledger> extractLines = getSpecialLedgerExtract(head, fromDate, toDate);
                    if (extractLines != null && extractLines.Count > 0)
                    {
                        results.AddRange(extractLines);
                    }
                    // Sorting by date is needed because the extract rows are appended after the
                    // union rows.
                    results = results.OrderBy(s => s.date).ToList();
                }

                if (head!=null)
                {
                    results.ForEachParallel(s =>
                    {
                        s.Head = head.name;
                        s.Group_Id = head.Group_Id;
                        s.credit = s.credit ?? 0;
                        s.debit = s.debit ?? 0;

                    });
                }
            }

            else
            {
                // The outer select uses sum without group by, so it yields exactly one row even
                // when nothing matches. Its sums are then null. Its branch_id is always
                // SelectedBranchId, whether or not the branch filter was applied.
                sbsqlTrans.AppendLine(" select " + SelectedBranchId.ToString() + " as branch_id, sum(credit) as credit, sum(debit) as debit, 'OB' as particular from ( ");
                sbsqlTrans.AppendLine(string.Format(SQLTraderTransactionOB, head.Head_Id, filter));

                sbsqlTrans.AppendLine("   union all ");
                if (head.Group_Id != GlobalProperty.Instance.CashAccount)
                {
                    sbsqlTrans.AppendLine(string.Format(
                        SQLTraderTransaction.Replace("and pm.ledger_id={0}", ""), head.Head_Id,
                        GlobalProperty.Instance.FyearStart.ConvertToDbStringDateOnly(),
                        fromDate.Date.AddDays(-1).ConvertToDbStringDateOnly(), "",
                           filter));
                }
                else
                {
                    // Cash-book rows of type 'J' are read as stored, like the other types and like
                    // the rows listed for the period. The Replace only has an effect when
                    // SQLTraderTransaction contains this exact text, spacing included.
                    string cashSql = SQLTraderTransaction.Replace("select branch_id, date, particular, credit, debit, Head_Id, vrano, vratype from cashbook where Head_Id={0} and vratype!='OB' and date(date) between date('{1}') and  date('{2}') {4}", "select branch_id, date, particular, credit, debit, Head_Id, vrano, vratype from cashbook where vratype!='J' and vratype!='OB' and  Head_Id={0}  and date(date) between date('{1}') and  date('{2}') {4} union select branch_id, date, particular, credit, debit, Head_Id, vrano, vratype from cashbook where  vratype='J' and Head_Id={0}  and vratype!='OB' and date(date) between date('{1}') and  date('{2}') {4}");
                    // The upper bound is the day before fromDate, so rows dated fromDate fall only
                    // in the period statement and are not counted twice.
                    sbsqlTrans.AppendLine(string.Format(cashSql, head.Head_Id, GlobalProperty.Instance.FyearStart.ConvertToDbStringDateOnly(),
                        fromDate.Date.AddDays(-1).ConvertToDbStringDateOnly(), " and Head_Id=-1 ", filter));
                }
                sbsqlTrans.AppendLine("  ) ");

                _logger.Trace(sbsqlTrans.ToString());
                // The semicolon ends the opening statement so the period statement that follows is
                // returned as a second result set.
                sbsqlTrans.AppendLine(";");
                if (head.Group_Id != GlobalProperty.Instance.CashAccount)
                {

                    sbsqlTrans.AppendLine(string.Format(
                        SQLTraderTransaction.Replace("and pm.ledger_id={0}", ""), head.Head_Id,
                        fromDate.ConvertToDbStringDateOnly(), toDate.ConvertToDbStringDateOnly(), "",
                        filter));
                }
                else
                {
                    sbsqlTrans.AppendLine(string.Format(
                        SQLTraderTransaction, head.Head_Id, fromDate.ConvertToDbStringDateOnly(),
                        toDate.ConvertToDbStringDateOnly(), " and Head_Id=-1 ", filter));
                }



                // The result sets are read in the order the statements were appended: first the
                // opening row, then the period rows. Reordering the SQL would break the mapping.
                using (var multipleResults = DbInstnace.DbConnection.QueryMultipleAsync(sbsqlTrans.ToString()).Result)
                {
                    var obTrans = multipleResults.Read<General_Ledger>().FirstOrDefault();
                    // The opening row is dated fromDate so it sorts at the start of the period.
                    obTrans.date = fromDate.Date;
                    obTrans.Head_Id = head.Head_Id;
                    var transactions = multipleResults.Read().Select(
                        s => new General_Ledger
                        {
                            particular = s.particular,
                            credit = Convert.ToDecimal(s.credit),
                            debit = Convert.ToDecimal(s.debit),
                            date = Convert.ToDateTime(s.date),
                            Head_Id = s.Head_Id,
                            Branch_Id = Convert.ToInt64(s.branch_id),
                            vrano = s.vrano,
                            vratype = s.vratype
                        }
                        ).ToList();
                    // The opening row is added first, which is why it can be reached later as
                    // results[0].
                    results.Add(obTrans);
                    if (transactions != null && transactions.Count > 0)
                    {
                        results.AddRange(transactions);
                    }
                    transactions = null;
                }

                if (GlobalProperty.Instance.LedgerExtractonFromTransactions.Contains(head.Group_Id.ToString()))
                {
                    List<General_Ledger> extractLines = getSpecialLedgerExtract(head, fromDate, toDate);
                    if (extractLines != null && extractLines.Count > 0)
                    {
                        // An 'OB' row from the special extract is folded into the opening entry
                        // instead of being listed, so the report shows one opening line. A side
                        // with nothing to sum is null and counts as 0.
                        var extractOpening = extractLines.Where(s => s.vratype == "OB").FirstOrDefault();
                        if (extractOpening != null)
                        {
                            results[0].credit = (results[0].credit ?? 0) + (extractOpening.credit ?? 0);
                            results[0].debit = (results[0].debit ?? 0) + (extractOpening.debit ?? 0);
                            extractLines.Remove(extractOpening);
                        }
                        results.AddRange(extractLines);
                    }
                    extractLines = null;
                    // LINQ OrderBy is stable, so the opening row stays ahead of other rows with
                    // the same date value.
                    results = results.OrderBy(s => s.date).ToList();
                }
            }

            if (head!=null)
            {


                results.ForEachParallel(s =>
                {
                    // Every row, including the opening row, is linked to the head object and takes
                    // its name and group. Null amounts become 0 so the running-balance helpers get
                    // numbers.
                    s.items = head;
                    s.Head = head.name;
                    s.Group_Id = head.Group_Id;
                    s.credit = s.credit ?? 0;
                    s.debit = s.debit ?? 0;

                });

                // Each vratype code maps to one label. Rows with any other code keep their
                // transactionType unchanged.
                results.Where(s => s.vratype == "IP").ForEachParallel(s => s.transactionType = LabelResources.Purchase);
                results.Where(s => s.vratype == "IR").ForEachParallel(s => s.transactionType = LabelResources.Purchase_Return);
                results.Where(s => s.vratype == "S").ForEachParallel(s => s.transactionType = LabelResources.Sales);
                results.Where(s => s.vratype == "C").ForEachParallel(s => s.transactionType = LabelResources.Sales_Return);
                results.Where(s => s.vratype == "P").ForEachParallel(s => s.transactionType = LabelResources.Payment);
                results.Where(s => s.vratype == "R").ForEachParallel(s => s.transactionType = LabelResources.Receipt);
                results.Where(s => s.vratype == "J").ForEachParallel(s => s.transactionType = LabelResources.Journal);
                // This runs after the vratype labels, so a row whose particular is "OB" ends up
                // with the opening-balance label and text, whatever its vratype.
                results.Where(s => s.particular == "OB").ForEachParallel(s => { s.transactionType = LabelResources.OB; s.particular = LabelResources.Opening_Balance; });
            }

            // Cash heads use the cash running-balance helper and all other heads use the general
            // one. Each returns the list that the method hands back.
            if (head.Group_Id == GlobalProperty.Instance.CashAccount)
            {
                results = GlobalUtil.Instance.GetRunningBalanceCash(results);
            }
            else
            {
                results = GlobalUtil.Instance.GetRunningBalance(results);

            }

            return results;
        }
    }


}
