/*
 * Loads a party's bill-wise balances by SQL and maps each row to a payment record; for sales bills
 * it then makes amounts positive and fills in credit period, elapsed days and due dates from party
 * defaults.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Business.Data;
using Business.Data.Common;
using Common.Utilities;
using Dapper;

namespace InvPlusDBProvider
{
  public partial class SQLHelperInvPlus : IDBProvider.ISqlHelper
  {
    #region "Payments"

    public List<Invoice_BillWise_payment> getCustomerTranBalance(Heads objParty, string type,
      string additionalWhareClause)
    {
      var list = DbInstnace.DbConnection.Query<dynamic>(string.Format(SQLCustomerBillwiseBalance,
                   objParty.Head_Id, type, additionalWhareClause))
        .Select(delegate(dynamic s)
        {
          // Balance type comes from the raw signed value, before the Abs below, so negative
          // balances stay marked DB.
          return new Invoice_BillWise_payment
          {
            party_id = objParty.Head_Id,
            bill_no = s.bill_no,
            bill_dt = Convert.ToDateTime(s.bill_dt),
            bill_type = s.bill_type,
            balance = Convert.ToDecimal(s.bal_amount),
            balance_type = s.bal_amount < 0 ? "DB" : "CR",
            amount = Convert.ToDecimal(s.amount),
            credit_period = Convert.ToInt16(s.credit_period)
          };
        }).ToList();
      // Only a type filter containing the quoted code 'S' triggers these adjustments.
      if (type.Contains("'S'"))
      {
        list.Where(s => s.bill_type == "S").ForEachParallel(s =>
        {
          s.amount = Math.Abs(s.amount ?? 0);
          s.balance = Math.Abs(s.balance ?? 0);
        });
        // Runs before the due-date step so zero-period sales bills take the party period first; a
        // bill 10 days old with party period 30 gets credit_days 10 and due date bill date plus
        // 30.
        list.Where(s => s.bill_type == "S" && s.credit_period == 0).ForEachParallel(s =>
        {
          s.credit_period = objParty.credit_period;
          s.credit_days = (GlobalProperty.Instance.LoginDate - s.bill_dt).Days;
        });
        list.Where(s => s.credit_period > 0).ForEachParallel(s => { s.due_date = s.bill_dt.AddDays(s.credit_period ?? 0); });
        if (objParty.credit_period > 0)
          list.Where(s => !s.due_date.HasValue)
            .ForEachParallel(s => { s.due_date = s.bill_dt.AddDays(objParty.credit_period); });
      }

      return list;
    }

    #endregion
  }
}
