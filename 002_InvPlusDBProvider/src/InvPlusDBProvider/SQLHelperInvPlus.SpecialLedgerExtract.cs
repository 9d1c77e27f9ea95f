/*
 * Builds one account head's ledger lines for a date range from the SQL template returned by
 * getSpecialLedgerString(head), which is filled with the head id and two date bounds. A range
 * starting on the financial-year start runs the template once. Any other start sends two
 * statements in one batch: the template summed from year start to the day before fromDate as an
 * opening-balance row, then the template for the range itself. Voucher types "P" and "R" are then
 * relabelled, and rows without a positive amount are dropped.
 */
using Business.Data;
using Common.Utilities;
using Dapper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.Common;
using IDBProvider;
using Business.Data.Common;
using LocalResources;
using System.Data.SQLite;
using System.Text;
using NLog;

namespace InvPlusDBProvider
{
    public partial class SQLHelperInvPlus : ISqlHelper
    {


        #region Support Functions For Reports

        public List<General_Ledger> getSpecialLedgerExtract(Heads head, System.DateTime fromDate, System.DateTime toDate)
        {
            StringBuilder sbQuery = new StringBuilder();

            List<General_Ledger> ledgerLines = new List<General_Ledger>();


            // CompareTo compares the full DateTime, so a fromDate that differs from FyearStart
            // only by time of day still takes the opening-balance branch.
            if (fromDate.CompareTo(GlobalProperty.Instance.FyearStart) == 0)
            {
                sbQuery.AppendLine(string.Format(getSpecialLedgerString(head), head.Head_Id, fromDate.ConvertToDbStringDateOnly(), toDate.ConvertToDbStringDateOnly()));


                _logger.Trace(string.Format(sbQuery.ToString()));
                ledgerLines = DbInstnace.DbConnection.Query(sbQuery.ToString()).Select(s => new General_Ledger
                {
                    credit = Convert.ToDecimal(s.credit),
                    debit = Convert.ToDecimal(s.debit),
                    date = Convert.ToDateTime(s.date),
                    Head_Id = s.Head_Id,
                    Branch_Id = s.branch_id,
                    vrano = s.vrano,
                    vratype = s.vratype

                }).ToList();





            }
            else
            {

                string specialLedgerSql = getSpecialLedgerString(head);


                // The template becomes a subquery, and its three placeholders take the head id,
                // the year start and the day before fromDate, so a fromDate of the 10th sums
                // movements up to the 9th.
                sbQuery.AppendLine(string.Format("select sum(credit) as credit, sum(debit) as debit from ( " + specialLedgerSql + " ) "
                   , head.Head_Id, GlobalProperty.Instance.FyearStart.ConvertToDbStringDateOnly(), fromDate.Date.AddDays(-1).ConvertToDbStringDateOnly()));


                _logger.Trace(string.Format("getSpecialLedgerExtract getting ob from financial year starting up to from date : " + sbQuery.ToString()));



                // The semicolon separates the two statements so QueryMultipleAsync returns two
                // result sets, read in the same order they were written.
                sbQuery.AppendLine(";");
                sbQuery.AppendLine(string.Format(specialLedgerSql, head.Head_Id, fromDate.ConvertToDbStringDateOnly(), toDate.ConvertToDbStringDateOnly()));

                using (var multipleResults = DbInstnace.DbConnection.QueryMultipleAsync(sbQuery.ToString()).Result)
                {
                    // The first result set is the single summed row; it must be read before the
                    // detail rows.
                    var openingLine = multipleResults.Read<General_Ledger>().FirstOrDefault();


                    // Stamping fromDate and "OB" marks this row as the balance brought forward
                    // into the range.
                    openingLine.date = fromDate.Date;
                    openingLine.vratype = "OB";


                    _logger.Trace(string.Format("getSpecialLedgerExtract getting the CB : " + sbQuery.ToString()));

                    var detailLines = multipleResults.Read<dynamic>().Select(s => new General_Ledger
                    {
                        credit = Convert.ToDecimal(s.credit),
                        debit = Convert.ToDecimal(s.debit),
                        date = Convert.ToDateTime(s.date),
                        Head_Id = s.Head_Id,
                        Branch_Id = Convert.ToInt64(s.branch_id),
                        vrano = s.vrano,
                        vratype = s.vratype

                    }).ToList();



                    // The opening row is placed ahead of the detail rows.
                    ledgerLines.Add(openingLine);

                    if (detailLines != null && detailLines.Count > 0)
                    { ledgerLines.AddRange(detailLines); }

                    detailLines = null;
                }
            }


            ledgerLines.Where(s => s.vratype == "P").ForEachParallel(s =>
            {
                s.vratype = "IP";
            });
            ledgerLines.Where(s => s.vratype == "R").ForEachParallel(s =>
            {
                s.vratype = "IR";
            });


            // An opening row whose summed credit and debit are both zero is also removed here.
            return ledgerLines.Where(s => s.credit > 0 || s.debit > 0).ToList();//handle cancelled vouchers


        }



        #endregion
    }
}
