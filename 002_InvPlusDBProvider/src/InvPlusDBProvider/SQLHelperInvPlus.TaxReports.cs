/*
 * Builds a tax report for a date range by running the SQLTaxReport query and mapping each row to a
 * clsTaxReport. For tax-inclusive lines it then works out the pre-tax amount. Last, it reads one
 * grouped address row per bill in the selected branches and, for each bill that has one,
 * overwrites the party on that bill's report lines with the address name marked as cash.
 */
#region

using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using Business.Data;
using Common;
using Common.Utilities;
using Dapper;
using IDBProvider;
using NLog.LayoutRenderers;

#endregion

namespace InvPlusDBProvider
{
    public partial class SQLHelperInvPlus : ISqlHelper
    {
        
        public List<clsTaxReport> getTaxReports(DateTime fromDate, DateTime toDate)
        {

            // Both dates are formatted date-only and fill placeholders 0 and 1 of SQLTaxReport.
            // The primary tax fields are read from the vat_per and vat_amt columns.
            // tax_before_amount starts equal to amount and is only changed below for tax-inclusive
            // lines.
            var taxLines = DbInstnace.DbConnection.Query(string.Format(SQLTaxReport,fromDate.ConvertToDbStringDateOnly(),toDate.ConvertToDbStringDateOnly())).Select(
                s =>
                    new clsTaxReport
                    {
                        ref_no = s.ref_no,
                        bill_no = s.bill_no,
                        bill_dt = Convert.ToDateTime(s.bill_dt),
                        hsn_Code = s.hsn_Code,
                        primary_tax_per = Convert.ToDecimal(s.vat_per),
                        primary_tax_amt = Convert.ToDecimal(s.vat_amt),
                        sec_tax_per = Convert.ToDecimal(s.sec_tax_per),
                        sec_tax_amt = Convert.ToDecimal(s.sec_tax_amt),
                        intra_tax_per = Convert.ToDecimal(s.intra_tax_per),
                        intra_tax_amt = Convert.ToDecimal(s.intra_tax_amt),
                        additional_tax_per = Convert.ToDecimal(s.additional_tax_per),
                        additional_tax_amt = Convert.ToDecimal(s.additional_tax_amt),
                        additional_tax_qty_rate = Convert.ToDecimal(s.additional_tax_qty_rate),
                        additional_tax_qty_amt = Convert.ToDecimal(s.additional_tax_qty_amt),
                        amount = Convert.ToDecimal(s.amount),
                        tax_before_amount = Convert.ToDecimal(s.amount),
                        is_tax_inclusive = Convert.ToInt16(s.is_tax_inclusive),
                        discount = Convert.ToDecimal(s.discount),
                        type = s.type,
                        head_id = s.Head_Id,
                        group_id = s.Group_Id,
                        party = s.party,
                        party_GSTNo = s.party_GSTNo
                    }).ToList();
            // Tax-inclusive lines have their taxes taken out of the amount.
            taxLines.Where(s=>s.is_tax_inclusive==1).ForEachParallel(s =>
                                                                {

                                                                    // For example, an amount of 118 with primary and
                                                                    // secondary tax of 9 each and no other taxes gives
                                                                    // 100. Exclusive lines keep the full amount.
                                                                    s.tax_before_amount = s.amount - s.primary_tax_amt - s.sec_tax_amt - s.intra_tax_amt - s.additional_tax_amt - s.additional_tax_qty_amt;
                                                                });

            // Get all address
            foreach (var address in DbInstnace.DbConnection.Query<Business.Data.Sales_address>(@"select max(name) as name,max(phone) as phone,max(email) as email,max(dob) as dob, si.bill_no, si.bill_dt,si.type from Sales_address as si left join Sales_header sh on  (sh.bill_no=si.bill_no and  sh.bill_dt=si.bill_dt and sh.type=si.type and sh.branch_Id=si.branch_Id) where sh.Branch_Id in (" + SelectedBranchId.ToString() + @") and date(si.bill_dt) between date('" + fromDate.ConvertToDbStringDateOnly() + @"') and  date('" + toDate.ConvertToDbStringDateOnly() + @"') group by si.bill_no, si.bill_dt,si.type,si.branch_Id ").ToList())
            {

                // A line belongs to the address when bill_no matches as a string, the bill dates
                // fall on the same day regardless of time, and the type is equal.
                var billLines = taxLines.Where(s => s.bill_no == address.bill_no.ToString() && s.bill_dt.Value.Date == address.bill_dt.Value.Date && s.type == address.type)?.ToList();
                // Bills with an address row but no tax lines in the report are left alone.
                if(billLines!=null && billLines.Count()>0)
                {
                    // Only the party field is replaced; party_GSTNo keeps the value from the
                    // query.
                    billLines.ForEach(s=> s.party = address.Name + " - Cash");
                }
            }
            



            // The list is empty when the tax query returns no rows.
            return taxLines;
        }
    }
}
