/*
 * Builds the text of one SQLite query that lists ledger entries for a single account head, derived
 * from purchase, sales, payment and sales-header rows. Every row has seven columns: branch, date,
 * credit, debit, head id, voucher number and voucher type. The head's group id decides which union
 * branches are appended. Each branch ends in "union all"; the last one is trimmed off and the
 * whole union is wrapped so it can be ordered by date. The returned text still contains {0} for
 * the head id and {1} and {2} for the start and end of the date range. The branch filter comes
 * from SelectedBranchId, and rounding in the expense branches comes from the company settings,
 * both read at call time.
 */
using System.Data.SQLite;
using System.Linq;
using Business.Data;
using System.Security.Permissions;
using IDBProvider;
using Dapper;
using System.Dynamic;
using System.Data.Common;
using Business.Data.Common;

namespace InvPlusDBProvider
{
    public partial class SQLHelperInvPlus : ISqlHelper
    {
        /// <summary>
        /// Returns an empty string, not a runnable statement, when the head's group matches none of
        /// the five group ids tested below. The tests are independent ifs rather than else-ifs, so
        /// if two GlobalProperty group ids were equal, both sets of branches would be appended to
        /// the same union.
        /// </summary>
        public string getSpecialLedgerString(Heads head)
        {
            // Collects the union branches. Every appended branch must yield the same seven columns
            // in the same order (branch_id, date, credit, debit, Head_Id, vrano, vratype), and it
            // must end with exactly "union all " so the trim near the end removes the right text.
            string query = "";
                      
                                 
            // Purchase head: adds one debit row per purchase bill and one credit row per purchase
            // return bill. Rows appear only when {0} is the purchase head stored in defaults for
            // the selected branch. These rows carry the header's own Head_Id column, not {0}.
            if (head.Group_Id == GlobalProperty.Instance.AccountPurchase) 
            {
                // The debit is the bill's header net_amount minus the taxes on its invoice lines,
                // found by a correlated subquery on the same bill number, date, type, head and
                // branch. For example, net_amount 1180 with lines carrying vat 90 and sec_tax 90
                // gives a debit of 1180 - 180 = 1000. The 180 shows up instead in the tax-head
                // branches below. The leading "--" SQL comment ends at the newline inside the
                // verbatim literal, so SQL must never be added after it on that line.
                query += @"--purchase ledger for purchase head
                            select ph.branch_id, date(bill_dt) as date,  0 as credit, (sum(net_amount)-(select sum(ifnull(vat_amt,0)) +
                            sum(ifnull(sec_tax_amt,0))+sum(ifnull(inter_tax_amt,0)) +sum(ifnull(additional_tax_amt,0))+
                            sum(ifnull(additional_tax_qty_amt,0)) from purchase_invoice pi where  pi.bill_no=ph.bill_no
                            and date(pi.bill_dt)=date(ph.bill_dt) and pi.type=ph.type and pi.head_id=ph.head_id and pi.Branch_Id=ph.Branch_Id ) ) as debit, 
                            Head_Id, bill_no  as vrano, type as vratype from Purchase_header ph, defaults where type='P' and  ph.Branch_Id in (" + SelectedBranchId.ToString() +@")  and defaults.Branch_Id=" + SelectedBranchId.ToString() + @" and defaults.purchase_Head_Id={0}  and  date(bill_dt) between date('{1}') and  date('{2}')  group by ph.branch_id,bill_no,bill_dt,head_id, type      union all ";

                // Type 'R' returns use the same net-of-tax computation, but the amount lands in
                // credit, reversing the purchase side.
                query += @"--purchase return ledger for purchase return head
                            select ph.branch_id, date(bill_dt) as date,  (sum(net_amount)-(select sum(ifnull(vat_amt,0)) +
                            sum(ifnull(sec_tax_amt,0))+sum(ifnull(inter_tax_amt,0)) +sum(ifnull(additional_tax_amt,0))+sum(ifnull(additional_tax_qty_amt,0)) from 
                            purchase_invoice pi where  pi.bill_no=ph.bill_no and date(pi.bill_dt)=date(ph.bill_dt) and 
                            pi.type=ph.type and pi.head_id=ph.head_id and pi.Branch_Id=ph.Branch_Id ) ) as credit, 0 as debit, 
                            Head_Id, bill_no  as vrano, type as vratype from Purchase_header ph, defaults where type='R'  and 
                            ph.Branch_Id in (" + SelectedBranchId.ToString() +@") and defaults.Branch_Id=" + SelectedBranchId.ToString() + @" and defaults.purchase_Head_Id={0} 
                            and  date(bill_dt) between date('{1}') and  date('{2}')  group by ph.branch_id,bill_no,bill_dt,head_id, type     union all ";
            }


            // Sales head: sums invoice line totalAmount per bill. Type 'S' sales credit the head
            // and type 'C' returns debit it, but only when {0} is the branch's default sales head.
            // Unlike the purchase branches, Head_Id here is the requested head {0}.
            if (head.Group_Id == GlobalProperty.Instance.AccountSales)
            {
                // bill_no is cast to text so vrano comes back as text from sales rows. Rows are
                // grouped by branch, bill number and type, giving one credit row per sales bill.
                query += @" --Sales ledger for sales head
                            select si.branch_id, date(bill_dt) as date, sum(totalAmount) as credit, 0 as debit, 
                            {0} as Head_Id, CAST(bill_no as text) as vrano, type as vratype from sales_invoice si, defaults where 
                            si.type='S'  and  si.Branch_Id in (" + SelectedBranchId.ToString() +@") and 
                            defaults.Branch_Id=" + SelectedBranchId.ToString() + @" and defaults.sales_Head_Id={0} and date(bill_dt) between date('{1}') and 
                            date('{2}')  group by si.branch_id,bill_no, type      union all ";

                // Return rows use the same grouping as sales, with the summed totalAmount moved to
                // debit.
                query += @" --Sales return ledger for sales return head
                            select si.branch_id, date(bill_dt) as date, 0 as credit, sum(totalAmount) as debit, 
                            {0} as Head_Id, CAST(bill_no as text) as vrano, type as vratype from sales_invoice si, defaults where 
                            si.type='C'  and  si.Branch_Id in (" + SelectedBranchId.ToString() +@") and defaults.Branch_Id=" + SelectedBranchId.ToString() + @" and 
                            defaults.sales_Head_Id={0} and  date(bill_dt) between date('{1}') and  date('{2}')  
                            group by si.branch_id,bill_no, type      union all ";           
            }

            // Tax head: builds one branch for each of four tax amounts: vat, secondary,
            // interstate, and additional plus quantity-based additional. Each branch keeps invoice
            // lines whose item's Tax_Informations row names {0} as the head for that tax kind, so
            // one head can collect several kinds. There are four transaction types times four
            // kinds, giving sixteen branches in total.
            if (head.Group_Id == GlobalProperty.Instance.TaxAccount)
            {
                // Purchases (type 'P') debit the tax head, and all four branches read
                // purchase_invoice. Each line's tax is rounded to 2 decimals before summing. Two
                // lines of 1.004 therefore give 1.00 + 1.00 = 2.00, whereas rounding the 2.008
                // total would give 2.01. The >0 filters drop lines without that tax, so a bill
                // with no such tax produces no row. The additional-tax branch adds both additional
                // columns and keeps a line if either is positive.
                query += @" --Purchase ledger for tax head
                            select si.branch_id,date(bill_dt) as date, 0 as credit, sum(ROUND(ifnull(vat_amt,0),2)) as debit, 
                            {0} as Head_Id, bill_no as vrano, type as vratype from purchase_invoice si where 
                            si.type='P' and si.vat_amt>0 and Item_Id in (select i.item_Id from Item_rates i 
                            join Tax_Informations it on i.tax_Id=it.id where it.tax_head_Id={0} ) and 
                            date(bill_dt) between date('{1}') and  date('{2}')  and  si.Branch_Id in (" + SelectedBranchId.ToString() +@")  group by si.branch_id, bill_no, type  union all 
                            --Sales ledger for secondary tax head
                            select si.branch_id,date(bill_dt) as date, 0 as credit, sum(ROUND(ifnull(sec_tax_amt,0),2)) as debit, 
                            {0} as Head_Id, bill_no as vrano, type as vratype from purchase_invoice si where 
                            si.type='P' and  si.sec_tax_amt>0 and Item_Id in (select i.item_Id from Item_rates i
                            join Tax_Informations it on i.tax_Id=it.id where it.sec_tax_head_Id={0} ) and 
                            date(bill_dt) between date('{1}') and  date('{2}')  and  si.Branch_Id in (" + SelectedBranchId.ToString() +@")  group by si.branch_id, bill_no, type  union all 
                            --Sales ledger for Interstate tax head
                            select si.branch_id,date(bill_dt) as date, 0 as credit, sum(ROUND(ifnull(inter_tax_amt,0),2)) as debit, 
                            {0} as Head_Id, bill_no as vrano, type as vratype from purchase_invoice si where 
                            si.type='P' and  si.inter_tax_amt>0 and Item_Id in (select i.item_Id from Item_rates i 
                            join Tax_Informations it on i.tax_Id=it.id where it.inter_tax_head_Id={0} ) and 
                            date(bill_dt) between date('{1}') and  date('{2}')  and  si.Branch_Id in (" + SelectedBranchId.ToString() +@")  group by si.branch_id, bill_no, type  union all 
                            --Sales ledger for CESS tax head
                            select si.branch_id,date(bill_dt) as date, 0 as credit, sum(ROUND(ifnull(additional_tax_amt,0)+ifnull(additional_tax_qty_amt,0),2)) as debit, 
                            {0} as Head_Id, bill_no as vrano, type as vratype from purchase_invoice si where 
                            si.type='P' and  (si.additional_tax_amt>0 or si.additional_tax_qty_amt>0) and Item_Id in (select i.item_Id from Item_rates i 
                            join Tax_Informations it on i.tax_Id=it.id where it.additional_tax_head_Id={0} ) and 
                            date(bill_dt) between date('{1}') and  date('{2}')  and  si.Branch_Id in (" + SelectedBranchId.ToString() +@")  group by si.branch_id, bill_no, type  union all ";

                // Purchase returns (type 'R') mirror the four purchase branches on
                // purchase_invoice, with each rounded sum in credit instead of debit.
                query += @" --Purchase Return ledger for tax head
                            select si.branch_id,date(bill_dt) as date, sum(ROUND(ifnull(vat_amt,0),2)) as credit, 0 as debit, 
                            {0} as Head_Id, bill_no as vrano, type as vratype from purchase_invoice si where 
                            si.type='R' and si.vat_amt>0 and Item_Id in (select i.item_Id from Item_rates i 
                            join Tax_Informations it on i.tax_Id=it.id where it.tax_head_Id={0} ) and 
                            date(bill_dt) between date('{1}') and  date('{2}')  and  si.Branch_Id in (" + SelectedBranchId.ToString() +@")  group by si.branch_id, bill_no, type  union all 
                            --Sales ledger for secondary tax head
                            select si.branch_id,date(bill_dt) as date, sum(ROUND(ifnull(sec_tax_amt,0),2)) as credit, 0 as debit, 
                            {0} as Head_Id, bill_no as vrano, type as vratype from purchase_invoice si where 
                            si.type='R' and  si.sec_tax_amt>0 and Item_Id in (select i.item_Id from Item_rates i
                            join Tax_Informations it on i.tax_Id=it.id where it.sec_tax_head_Id={0} ) and 
                            date(bill_dt) between date('{1}') and  date('{2}')  and  si.Branch_Id in (" + SelectedBranchId.ToString() +@")  group by si.branch_id, bill_no, type  union all 
                            --Sales ledger for Interstate tax head
                            select si.branch_id,date(bill_dt) as date, sum(ROUND(ifnull(inter_tax_amt,0),2)) as credit, 0 as debit, 
                            {0} as Head_Id, bill_no as vrano, type as vratype from purchase_invoice si where 
                            si.type='R' and  si.inter_tax_amt>0 and Item_Id in (select i.item_Id from Item_rates i 
                            join Tax_Informations it on i.tax_Id=it.id where it.inter_tax_head_Id={0} ) and 
                            date(bill_dt) between date('{1}') and  date('{2}')  and  si.Branch_Id in (" + SelectedBranchId.ToString() +@") 
                            group by si.branch_id, bill_no, type  union all 
                            --Sales ledger for CESS tax head
                            select si.branch_id,date(bill_dt) as date, sum(ROUND(ifnull(additional_tax_amt,0)+ifnull(additional_tax_qty_amt,0),2)) as credit, 0 as debit, 
                            {0} as Head_Id, bill_no as vrano, type as vratype from purchase_invoice si where 
                            si.type='R' and  (si.additional_tax_amt>0 or si.additional_tax_qty_amt>0) and Item_Id in (select i.item_Id from Item_rates i 
                            join Tax_Informations it on i.tax_Id=it.id where it.additional_tax_head_Id={0} ) and 
                            date(bill_dt) between date('{1}') and  date('{2}')  and  si.Branch_Id in (" + SelectedBranchId.ToString() +@")  group by si.branch_id, bill_no, type  union all ";

                // Sales (type 'S') read sales_invoice and credit the tax head, with bill_no cast
                // to text to match the sales-head rows. Rounding per line and the >0 filters work
                // as in the purchase branches.
                query += @" --Sales ledger for tax head
                            select si.branch_id, date(bill_dt) as date, sum(ROUND(ifnull(vat_amt,0),2)) as credit, 0 as debit, 
                            {0} as Head_Id, CAST(bill_no as text) as vrano, type as vratype from sales_invoice si where 
                            si.type='S' and  si.vat_amt>0 and Item_Id in (select i.item_Id from Item_rates i 
                            join Tax_Informations it on i.tax_Id=it.id where it.tax_head_Id={0} ) and 
                            date(bill_dt) between date('{1}') and  date('{2}')  and  si.Branch_Id in (" + SelectedBranchId.ToString() +@")  group by si.branch_id, bill_no, type  union all 
                            --Sales ledger for secondary tax head
                            select si.branch_id,date(bill_dt) as date, sum(ROUND(ifnull(sec_tax_amt,0),2)) as credit, 0 as debit, 
                            {0} as Head_Id, CAST(bill_no as text) as vrano, type as vratype from sales_invoice si where 
                            si.type='S' and  si.sec_tax_amt>0 and Item_Id in (select i.item_Id from Item_rates i 
                            join Tax_Informations it on i.tax_Id=it.id where it.sec_tax_head_Id={0} ) and 
                            date(bill_dt) between date('{1}') and  date('{2}')  and  si.Branch_Id in (" + SelectedBranchId.ToString() +@")  group by si.branch_id, bill_no, type  union all 
                            --Sales ledger for Interstate tax head
                            select si.branch_id,date(bill_dt) as date, sum(ROUND(ifnull(inter_tax_amt,0),2)) as credit, 0 as debit, 
                            {0} as Head_Id, CAST(bill_no as text) as vrano, type as vratype from sales_invoice si where 
                            si.type='S' and si.inter_tax_amt>0 and Item_Id in (select i.item_Id from Item_rates i 
                            join Tax_Informations it on i.tax_Id=it.id where it.inter_tax_head_Id={0} ) and 
                            date(bill_dt) between date('{1}') and  date('{2}')  and  si.Branch_Id in (" + SelectedBranchId.ToString() +@")   group by si.branch_id, bill_no, type  union all 
                            --Sales ledger for CESS tax head
                            select si.branch_id,date(bill_dt) as date, sum(ROUND(ifnull(additional_tax_amt,0)+ifnull(additional_tax_qty_amt,0),2)) as credit, 0 as debit, 
                            {0} as Head_Id, CAST(bill_no as text) as vrano, type as vratype from sales_invoice si where 
                            si.type='S' and (si.additional_tax_amt>0 or si.additional_tax_qty_amt>0) and Item_Id in (select i.item_Id from Item_rates i 
                            join Tax_Informations it on i.tax_Id=it.id where it.additional_tax_head_Id={0} ) and 
                            date(bill_dt) between date('{1}') and  date('{2}')  and  si.Branch_Id in (" + SelectedBranchId.ToString() +@")  group by bill_no, type  union all ";

                // Sales returns (type 'C') mirror the four sales branches, moving each rounded tax
                // sum to debit.
                query += @" --Sales return ledger for tax head
                            select si.branch_id,date(bill_dt) as date, 0 as credit, sum(ROUND(ifnull(vat_amt,0),2)) as debit, 
                            {0} as Head_Id, CAST(bill_no as text) as vrano, type as vratype from sales_invoice si where 
                            si.type='C' and si.vat_amt>0 and Item_Id in (select i.item_Id from Item_rates i 
                            join Tax_Informations it on i.tax_Id=it.id where it.tax_head_Id={0} ) and 
                            date(bill_dt) between date('{1}') and  date('{2}')  and  si.Branch_Id in (" + SelectedBranchId.ToString() +@")  group by si.branch_id, bill_no, type  union all 
                            --Sales ledger for secondary tax head
                            select si.branch_id,date(bill_dt) as date, 0 as credit, sum(ROUND(ifnull(sec_tax_amt,0),2)) as debit, 
                            {0} as Head_Id, CAST(bill_no as text) as vrano, type as vratype from sales_invoice si where 
                            si.type='C' and  si.sec_tax_amt>0 and Item_Id in (select i.item_Id from Item_rates i 
                            join Tax_Informations it on i.tax_Id=it.id where it.sec_tax_head_Id={0} ) and 
                            date(bill_dt) between date('{1}') and  date('{2}')  and  si.Branch_Id in (" + SelectedBranchId.ToString() +@")  group by si.branch_id, bill_no, type  union all 
                            --Sales ledger for Interstate tax head
                            select si.branch_id,date(bill_dt) as date, 0 as credit, sum(ROUND(ifnull(inter_tax_amt,0),2)) as debit, 
                            {0} as Head_Id, CAST(bill_no as text) as vrano, type as vratype from sales_invoice si where 
                            si.type='C' and  si.inter_tax_amt>0 and Item_Id in (select i.item_Id from Item_rates i 
                            join Tax_Informations it on i.tax_Id=it.id where it.inter_tax_head_Id={0} ) and 
                            date(bill_dt) between date('{1}') and  date('{2}')  and  si.Branch_Id in (" + SelectedBranchId.ToString() +@")  group by si.branch_id, bill_no, type  union all 
                            --Sales ledger for CESS tax head
                            select si.branch_id,date(bill_dt) as date, 0 as credit, sum(ROUND(ifnull(additional_tax_amt,0)+ifnull(additional_tax_qty_amt,0),2)) as debit, 
                            {0} as Head_Id, CAST(bill_no as text) as vrano, type as vratype from sales_invoice si where 
                            si.type='C' and  (si.additional_tax_amt>0 or si.additional_tax_qty_amt>0) and Item_Id in (select i.item_Id from Item_rates i 
                            join Tax_Informations it on i.tax_Id=it.id where it.additional_tax_head_Id={0} ) and 
                            date(bill_dt) between date('{1}') and  date('{2}')  and  si.Branch_Id in (" + SelectedBranchId.ToString() +@")  group by si.branch_id, bill_no, type  union all ";
            }


            // Cash head: the purchase and purchase-return branches read Purchase_header without
            // grouping, giving one row per header row whose cash is above zero. They are gated by
            // the branch's cashaccount_head default. The sales branches read Sales_payment
            // instead.
            if (head.Group_Id == GlobalProperty.Instance.CashAccount)                
            {
                // Purchase cash goes to debit, and the row carries the header's Head_Id rather
                // than {0}.
                query += @"--purchase ledger for Cash head 
                            select sh.branch_id,date(bill_dt) as date, 0 as credit, cash as debit,  Head_Id, bill_no as vrano,type as vratype from Purchase_header sh, defaults where 
                            type='P' and  cash>0 and (defaults.branch_id=sh.branch_id and defaults.cashaccount_head={0})  and date(bill_dt) between date('{1}') and  date('{2}') 
                            and  sh.Branch_Id in (" + SelectedBranchId.ToString() +@")  union all ";

                // Purchase-return cash goes to credit, under the same gate and date and branch
                // filters as the purchase branch.
                query += @"--purchase return ledger for Cash head 
                            select sh.branch_id,date(bill_dt) as date, cash as credit, 0 as debit,  Head_Id, bill_no as vrano,type as vratype from Purchase_header sh, defaults where 
                            type='R' and  cash>0 and (defaults.branch_id=sh.branch_id and defaults.cashaccount_head={0}) 
                            and date(bill_dt) between date('{1}') and  date('{2}') 
                            and  sh.Branch_Id in (" + SelectedBranchId.ToString() +@") union all ";

                // Net cash per payment is amount_received minus amount_returned, with nulls
                // counted as zero, and only positive nets are kept. Received 500 with 20 returned
                // gives a credit of 480; received 100 with 100 returned gives no row. A payment
                // counts only when its ledger is {0}, that ledger's group is 20, and the sale's
                // header head is not {0}. The where clause tests sh.type and sh.Branch_Id, so a
                // payment with no matching header yields nothing despite the left join. Rows are
                // grouped per payment mode.
                query += @"--Sales ledger cash paid
                            select sh.branch_id,date(sp.bill_dt) as date, sum(ifnull(amount_received,0)-ifnull(amount_returned,0)) as credit, 0 as debit, 
                            {0} as Head_Id, CAST(sp.bill_no as text)  as vrano, sp.type as vratype from  Sales_payment sp left join 
                            sales_header sh on sh.bill_no=sp.bill_no and sh.bill_dt=sp.bill_dt and sh.type=sp.type 
                            inner join heads h on sp.ledger_Id=h.Head_Id where sh.type='S' and  h.Group_Id=20 and 
                            sh.head_id !={0} and sp.ledger_id={0} and (ifnull(amount_received,0)-ifnull(amount_returned,0))>0  and date(sp.bill_dt) 
                            between date('{1}') and  date('{2}')
                            and  sh.Branch_Id in (" + SelectedBranchId.ToString() +@")  
                            group by sh.branch_id, sp.payment_mode_id, sh.bill_no, sh.type   union all ";

                // Returns (type 'C') use the same net-payment rules, with the amount placed in
                // debit.
                query += @"--Sales return ledger cash paid
                            select sh.branch_id,date(sp.bill_dt) as date, 0 as credit, sum(ifnull(amount_received,0)-ifnull(amount_returned,0)) as debit, 
                            {0} as Head_Id, CAST(sp.bill_no as text)  as vrano, sp.type as vratype from  Sales_payment sp left join 
                            sales_header sh on sh.bill_no=sp.bill_no and sh.bill_dt=sp.bill_dt and sh.type=sp.type 
                            inner join heads h on sp.ledger_Id=h.Head_Id where sh.type='C' and h.Group_Id=20 and 
                            sh.head_id !={0} and sp.ledger_id={0} and (ifnull(amount_received,0)-ifnull(amount_returned,0))>0  and date(sp.bill_dt) 
                            between date('{1}') and  date('{2}') 
                            and  sh.Branch_Id in (" + SelectedBranchId.ToString() +@")  
                            group by sh.branch_id, sp.payment_mode_id, sh.bill_no, sh.type   union all ";               
            }

            // Income head: bank_other_amt and delivery_charge on sales headers each get their own
            // branch, gated by the branch's addother_head default. Sales credit the head and
            // returns debit it. Per-bill sums are rounded to 2 decimals after summing, and a bill
            // carrying both amounts produces two rows with the same vrano.
            if (head.Group_Id == GlobalProperty.Instance.IncomeAccount)
            {
                // Sales bills with a positive bank_other_amt credit the head.
                query += @"--Sales ledger Add other bank amount
                            select sh.branch_id,date(bill_dt) as date,  round(sum(bank_other_amt),2) as credit, 0 as debit,
                            {0} as Head_Id, CAST(bill_no as text)  as vrano, type as vratype from  Sales_header sh, defaults where  sh.type='S'  
                            and  bank_other_amt>0  and defaults.branch_id=sh.branch_id and defaults.addother_head={0} and  date(bill_dt) between date('{1}') and  date('{2}') 
                            and  sh.Branch_Id in (" + SelectedBranchId.ToString() +@") group by sh.branch_id, bill_no, type  union all ";


                // Sales bills with a positive delivery_charge credit the head in a separate row.
                query += @" --Sales ledger Add delivery charges
                            select sh.branch_id,date(bill_dt) as date,  round(sum(delivery_charge),2) as credit, 0 as debit,  {0} as Head_Id, CAST(bill_no as text)  as vrano, type as vratype from  Sales_header sh, defaults where  sh.type='S'  
                            and  delivery_charge>0  and defaults.branch_id=sh.branch_id and defaults.addother_head={0} and  date(bill_dt) between date('{1}') and  date('{2}') 
                            and  sh.Branch_Id in (" + SelectedBranchId.ToString() +@") group by sh.branch_id, bill_no, type  union all ";

                // Return bills reverse the bank_other_amt entry into debit.
                query += @"--Sales ledger deduct other bank amount
                            select sh.branch_id,date(bill_dt) as date, 0 as credit,  round(sum(bank_other_amt),2) as debit,  {0} as Head_Id, 
                            CAST(bill_no as text)  as vrano, type as vratype from  Sales_header sh, defaults where  sh.type='C' and bank_other_amt>0  and 
                            defaults.branch_id=sh.branch_id and defaults.addother_head={0} and date(bill_dt) between date('{1}') and  date('{2}') 
                            and  sh.Branch_Id in (" + SelectedBranchId.ToString() +@") group by sh.branch_id, bill_no, type  union all ";

                // Return bills reverse the delivery_charge entry into debit.
                query += @"--Sales ledger deduct delivery charges
                            select sh.branch_id,date(bill_dt) as date, 0 as credit,  round(sum(delivery_charge),2) as debit,  {0} as Head_Id, 
                            CAST(bill_no as text)  as vrano, type as vratype from  Sales_header sh, defaults where  sh.type='C' and delivery_charge>0  and 
                            defaults.branch_id=sh.branch_id and defaults.addother_head={0} and date(bill_dt) between date('{1}') and  date('{2}') 
                            and  sh.Branch_Id in (" + SelectedBranchId.ToString() +@")  group by sh.branch_id, bill_no, type  union all ";          
            }


            // Expense head: the sign of rounded_amt on sales headers decides the side, and bills
            // with zero rounding produce no row. Rows are gated by the branch's roundamt_head
            // default. The rounding precision is Currency_No_Of_DecimalPlace concatenated into the
            // SQL as text.
            if (head.Group_Id == GlobalProperty.Instance.ExpenseAccount)
            {
                // abs makes both sides positive. With 2 decimal places, a sale with rounded_amt
                // -0.25 gives a debit of 0.25, and one with +0.30 gives a credit of 0.30.
                query += @" --Sales ledger Rounded amount
                            select sh.branch_id,date(bill_dt) as date, 0 as credit,  round(sum(abs(rounded_amt))," + GlobalProperty.Instance.CompanySettings.Currency_No_Of_DecimalPlace.ToString() + @") as debit,  {0} as Head_Id, CAST(bill_no as text)  as vrano, type as vratype from  Sales_header sh, defaults where  sh.type='S'  
                            and  rounded_amt<0 and defaults.branch_id=sh.branch_id and defaults.roundamt_head={0} and date(bill_dt) between date('{1}') and  date('{2}')
                            and  sh.Branch_Id in (" + SelectedBranchId.ToString() +@") group by sh.branch_id, bill_no, type union all
                            select sh.branch_id,date(bill_dt) as date,  round(sum(abs(rounded_amt))," + GlobalProperty.Instance.CompanySettings.Currency_No_Of_DecimalPlace.ToString() + @") as credit, 0 as debit,  {0} as Head_Id, CAST(bill_no as text)  as vrano, type as vratype from  Sales_header sh, defaults where  sh.type='S'  
                            and  rounded_amt>0 and defaults.branch_id=sh.branch_id and defaults.roundamt_head={0} and date(bill_dt) between date('{1}') and  date('{2}')  
                            and  sh.Branch_Id in (" + SelectedBranchId.ToString() +@") group by sh.branch_id, bill_no, type union all ";

                // Returns reverse the sales rule: a negative rounded_amt goes to credit and a
                // positive one to debit.
                query += @" --Sales return ledger Rounded amount
                            select sh.branch_id,date(bill_dt) as date, round(sum(abs(rounded_amt))," + GlobalProperty.Instance.CompanySettings.Currency_No_Of_DecimalPlace.ToString() + @") as credit,  0 as debit,  {0} as Head_Id, CAST(bill_no as text)  as vrano, type as vratype from  Sales_header sh, defaults where  sh.type='C'  
                            and rounded_amt<0 and defaults.branch_id=sh.branch_id and defaults.roundamt_head={0} and date(bill_dt) between date('{1}') and  date('{2}') 
                            and  sh.Branch_Id in (" + SelectedBranchId.ToString() +@") group by sh.branch_id, bill_no, type union all
                            select sh.branch_id,date(bill_dt) as date,  0 as credit, round(sum(abs(rounded_amt))," + GlobalProperty.Instance.CompanySettings.Currency_No_Of_DecimalPlace.ToString() + @") as debit,  {0} as Head_Id, CAST(bill_no as text)  as vrano, type as vratype from  Sales_header sh, defaults where  sh.type='C'  
                            and rounded_amt>0 and defaults.branch_id=sh.branch_id and defaults.roundamt_head={0} and date(bill_dt) between date('{1}') and  date('{2}')  
                            and  sh.Branch_Id in (" + SelectedBranchId.ToString() +@") group by sh.branch_id, bill_no, type union all ";       
            }

            // Drops the last 10 characters, which are exactly "union all " (5 letters, a space, 3
            // letters, a space). Every branch ends with that text, so changing its spacing would
            // leave a broken tail. The check skips this when nothing was appended.
            if (query.Length > 0)
                query = query.Substring(0, query.Length - 10);

            // Wrapping the union in a subquery makes "order by date" sort the combined rows of
            // every branch. An empty query skips the wrap, so an empty string is returned.
            if (!string.IsNullOrWhiteSpace(query))            
                query = "select * from ( " + query + " )  order by date";
                
                

            // The text still carries the {0}, {1} and {2} placeholders. {0} appears many times,
            // both as a selected value and in filters. Positional formatting with the head id,
            // start date and end date fills every occurrence of each placeholder.
            return query;
        }
    }
}
