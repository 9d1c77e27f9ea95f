/*
 * Loads a party's bill-wise balances and one item with its rate and unit-of-measure rows.
 * getVendorTranBalance fills SQLVendorBillwiseBalance with the party's Head_Id, the type text and
 * an extra where clause, then maps each row to an Invoice_BillWise_payment. When the type text
 * names 'P', purchase rows get positive amounts, a fallback credit period and due dates. getItem
 * reads the item by key, then reads its two child result sets in order.
 */
using Business.Data;
using Business.Data.Common;
using Common.Utilities;
using Dapper;
using IDBProvider;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;

namespace InvPlusDBProvider
{
    public partial class SQLHelperInvPlus : ISqlHelper
    {

        public List<Invoice_BillWise_payment> getVendorTranBalance(Heads objParty, string type
                                                    , string additionalWhareClause)
        {

            // A negative bal_amount gives "DB"; zero or positive gives "CR". This is set before
            // the later absolute-value step, so the sign survives only here.
            var lst = DbInstnace.DbConnection.Query<dynamic>(string.Format(SQLVendorBillwiseBalance,
                                        objParty.Head_Id, type, additionalWhareClause)).Select(s => new Invoice_BillWise_payment()
                                        {
                                            party_id = objParty.Head_Id,
                                            Purchase_bill_no = s.Purchase_bill_no,
                                            bill_dt = Convert.ToDateTime(s.bill_dt),
                                            bill_type = s.bill_type,
                                            balance = Convert.ToDecimal(s.bal_amount),
                                            balance_type = s.bal_amount<0 ? "DB" : "CR",
                                            amount = Convert.ToDecimal(s.amount),
                                            credit_period = Convert.ToInt16(s.credit_period)
                                        }).ToList();

            // Runs only when the type text contains the quoted 'P'.
            if (type.Contains("'P'"))
            {
                lst.Where(s => s.bill_type == "P").ForEachParallel(s =>
                {
                    s.amount = Math.Abs(s.amount.GetValueOrDefault());
                    s.balance = Math.Abs(s.balance.GetValueOrDefault());
                });

                //Paisa bhugantaner pore credit period 0 update kora hoyechilo
                lst.Where(s => s.bill_type == "P"
                                    && s.credit_period == 0).ForEachParallel(s =>
                                    {
                                        // Rows with a zero credit period take the party's credit
                                        // period, and credit_days counts days from the bill date
                                        // to the login date.
                                        s.credit_period = objParty.credit_period;
                                        s.credit_days = (Business.Data.Common.GlobalProperty.Instance.LoginDate - s.bill_dt).Days;
                                    }
                                    );


                // Applies to every row, not only purchase bills. For example, a bill dated 1 March
                // with a credit period of 30 is due on 31 March. A null credit period makes the
                // bill date the due date.
                lst.ForEachParallel(s => s.due_date = s.bill_dt.Date.AddDays(s.credit_period.GetValueOrDefault()));
            }

            return lst;
        }


        public Items getItem(long Id)
        {
            _logger.Debug("Started getItem");

            string multiSql = @"select *, rowid as Id from Item_rates where item_Id = @Id; select *,'=' as Sign, rowid as Id from Item_uom where item_Id = @Id;";

            // A null result skips the child queries, and null is returned.
            var itm = DbInstnace.DbConnection.Get<Items>(Id);
            if (itm != null)
            {
                using (var multi = DbInstnace.DbConnection.QueryMultiple(multiSql, new { Id }))
                {
                    // The reads must follow the statement order in multiSql: rates first, then
                    // units.
                    itm.itemRates = multi.Read<Item_rates>().ToList();
                    itm.itemUom = multi.Read<Item_uom>().ToList();
                    // Falls back to 0 when no cached group matches; a missing group_Id is looked
                    // up as 0.
                    itm.stock_type = (from s in Business.Data.Common.GlobalProperty.Instance.ItemsGroups
                                      where s.Id == itm.group_Id.GetValueOrDefault()
                                      select s.stock_type).DefaultIfEmpty(0).FirstOrDefault();

                }
            }

            _logger.Debug("Completed getItem");

            return itm;
        }
    }
}
