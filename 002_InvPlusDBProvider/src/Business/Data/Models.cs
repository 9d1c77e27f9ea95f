/*
 * Plain data classes for rows of the company database and for the report lines built from them,
 * with no behaviour of their own. They nest: Items carries its rate and unit lists, Sales_Ledger
 * and Items_StockReports each carry an Items, General_Ledger carries a Heads, Estimation_header
 * carries its Estimation_details, and Items_StockReports carries batch lines of its own type.
 * GlobalProperty keeps the company, defaults, SystemParameter, unit_type and Item_groups rows of
 * the open company, and GlobalUtil works on General_Ledger amounts and Items rates. The SimpleCRUD
 * Get and GetList calls read the table that has the class's name, with Get matching on its Id
 * column.
 */
using System;
using System.Collections.Generic;

namespace Business.Data
{
    // Rows of the company database; Dapper maps each property to the column of the same name.

    public class company
    {
        public string CompanyIdentity { get; set; }
        /// <summary>
        /// FillGlobalProperty takes the date part as the first day of the financial year and ends
        /// the year one day before the same day a year on. For example, a Period at 14:00 on the
        /// first of a month gives a year running from that first day to the last day of the
        /// previous month, one year later.
        /// </summary>
        public DateTime Period { get; set; }
        public int Currency_No_Of_DecimalPlace { get; set; }
    }

    /// <summary>
    /// There is one row per branch: GlobalProperty.BranchInfo keeps all of them and DefaultSettings
    /// keeps the branch's own. The table's head columns, such as cashaccount_head and
    /// sales_Head_Id, have no property here; FillGlobalProperty reads them with queries of their
    /// own.
    /// </summary>
    public class defaults
    {
        public bool enable_free_qty { get; set; }
        public bool free_qty_include_in_stock { get; set; }
    }

    /// <summary>
    /// A row whose SystemParameterID is a SystemParameters value holds that setting as text in
    /// Value. For 44, StockValuationType, the text stands for a StockValuationType member, such as
    /// 3 for Average.
    /// </summary>
    public class SystemParameter
    {
        public int SystemParameterID { get; set; }
        public string Value { get; set; }
    }

    public class unit_type
    {
        public long Id { get; set; }
        public string symbol { get; set; }
        public float? decimal_part { get; set; }
    }

    public class Item_groups
    {
        public long Id { get; set; }
        public int stock_type { get; set; }
    }

    public class Heads
    {
        public long Head_Id { get; set; }
        public string name { get; set; }
        /// <summary>
        /// FillGlobalProperty looks this up for the branch's cash, purchase, sales, income and
        /// expense heads and for one tax head. It stores the results in GlobalProperty as the
        /// groups that get special ledger rules.
        /// </summary>
        public long Group_Id { get; set; }
        public int credit_period { get; set; }
        public decimal? ob { get; set; }
        public string obtype { get; set; }
        public DateTime? createdOn { get; set; }
        public long? createdBy { get; set; }
        public long? modifiedBy { get; set; }
        public DateTime? modifiedOn { get; set; }
    }

    public class cashbook
    {
        public decimal? debit { get; set; }
        public decimal? credit { get; set; }
        public string vrano { get; set; }
        public string vratype { get; set; }
    }

    /// <summary>
    /// itemRates and itemUom have no matching columns in a single-table select, so Dapper leaves
    /// them null until they are filled separately.
    /// </summary>
    public class Items
    {
        public long Id { get; set; }
        public string name { get; set; }
        public string packing { get; set; }
        public string alias { get; set; }
        /// <summary>
        /// GlobalUtil.getItemUOMSellingRate compares a requested unit with this one: with unit 2,
        /// asking for 2 gives selling_rate, and asking for any other unit gives uom_selling_rate.
        /// </summary>
        public long unit { get; set; }
        public long? group_Id { get; set; }
        public string gpname { get; set; }
        public long? category_Id { get; set; }
        public long default_Loc_Id { get; set; }
        public string rack_no { get; set; }
        public decimal? reorder_level { get; set; }
        public decimal? lc { get; set; }
        public decimal? mrp { get; set; }
        public decimal? selling_rate { get; set; }
        public decimal? uom_selling_rate { get; set; }
        public byte[] photo { get; set; }
        public int stock_type { get; set; }
        public List<Item_rates> itemRates { get; set; }
        public List<Item_uom> itemUom { get; set; }
    }

    public class Item_rates
    {
        public long item_Id { get; set; }
        public long price_Id { get; set; }
        public decimal? rate { get; set; }
    }

    public class Item_uom
    {
        public long item_Id { get; set; }
    }

    public class Item_Category
    {
        public long Id { get; set; }
        public string Category_name { get; set; }
    }

    public class Sales_Ledger
    {
        public long Id { get; set; }
        public long Item_Id { get; set; }
        public long Branch_Id { get; set; }
        public Items item { get; set; }
        public string item_name { get; set; }
        public bool IsNewEntry { get; set; }
        public decimal qty { get; set; }
        public decimal? stock_qty { get; set; }
        public decimal? min_qty { get; set; }
        public decimal rate { get; set; }
        public decimal selling_rate { get; set; }
        public decimal? mrp { get; set; }
        public decimal lc { get; set; }
        public decimal discount { get; set; }
        public string rack_no { get; set; }
        public string batch_no { get; set; }
        public DateTime? batch_dt { get; set; }
        public DateTime? expire_dt { get; set; }
        public string description { get; set; }
        public string Unique_Batch_ID { get; set; }
        public string purchase_BillNo { get; set; }
        public long uom { get; set; }
        public long purchase_uom { get; set; }
        public string purchase_uom_symbol { get; set; }
        public string unit_mask { get; set; }
    }

    /// <summary>
    /// One type serves both an item's line and, through BatchWiseStock, its batch lines. Quantities
    /// come in pairs, the plain figure and its _free counterpart, for each movement: OB, Purchase,
    /// PurchaseReturn, Sales, SalesReturn, In, Out and CB, with an amount_ figure for the same
    /// movements. The example program prints qty_OB as opening, and Net_qty_CB with amount_CB as
    /// closing.
    /// </summary>
    public class Items_StockReports
    {
        public long Id { get; set; }
        public DateTime fromDate { get; set; }
        public DateTime toDate { get; set; }
        public string Item { get; set; }
        public string Group { get; set; }
        public Items ItemInfo { get; set; }
        public long uom { get; set; }
        public string Uom_Symbol { get; set; }
        public string type { get; set; }
        public string Transaction_Type { get; set; }
        public string Unique_Batch_ID { get; set; }
        public string bill_no { get; set; }
        public DateTime? bill_dt { get; set; }
        public string description { get; set; }
        public string batch_no { get; set; }
        public DateTime? batch_dt { get; set; }
        public DateTime? expire_dt { get; set; }
        public decimal? lc { get; set; }
        public decimal? mrp { get; set; }
        public decimal? rate { get; set; }
        public decimal? selling_rate { get; set; }
        public decimal? total { get; set; }
        public decimal? qty { get; set; }
        public decimal? qty_free { get; set; }
        public decimal? qty_OB { get; set; }
        public decimal? qty_OB_free { get; set; }
        public decimal? qty_Purchase { get; set; }
        public decimal? qty_Purchase_free { get; set; }
        public decimal? qty_PurchaseReturn { get; set; }
        public decimal? qty_PurchaseReturn_free { get; set; }
        public decimal? qty_Sales { get; set; }
        public decimal? qty_Sales_free { get; set; }
        public decimal? qty_SalesReturn { get; set; }
        public decimal? qty_SalesReturn_free { get; set; }
        public decimal? qty_In { get; set; }
        public decimal? qty_In_free { get; set; }
        public decimal? qty_Out { get; set; }
        public decimal? qty_Out_free { get; set; }
        public decimal? qty_CB { get; set; }
        public decimal? qty_CB_free { get; set; }
        public decimal? Net_qty_CB { get; set; }
        public decimal? amount_OB { get; set; }
        public decimal? amount_Purchase { get; set; }
        public decimal? amount_PurchaseReturn { get; set; }
        public decimal? amount_Sales { get; set; }
        public decimal? amount_SalesReturn { get; set; }
        public decimal? amount_In { get; set; }
        public decimal? amount_Out { get; set; }
        public decimal? amount_CB { get; set; }
        /// <summary>
        /// Holds lines of this same type; Dapper does not fill it from columns, so it is null
        /// unless set in code.
        /// </summary>
        public List<Items_StockReports> BatchWiseStock { get; set; }
    }

    /// <summary>
    /// GetRunningBalance adds each line's debit less credit to a total and stores that total in
    /// balance, so debit 100 and then credit 30 give 100 and then 70. GetRunningBalanceCash negates
    /// each step, giving -100 and then -70. Null amounts count as zero.
    /// </summary>
    public class General_Ledger
    {
        public long Branch_Id { get; set; }
        public long Head_Id { get; set; }
        public string Head { get; set; }
        public long Group_Id { get; set; }
        /// <summary>
        /// The head row a line belongs to; Dapper leaves it null when reading a flat select.
        /// </summary>
        public Heads items { get; set; }
        public DateTime date { get; set; }
        public string particular { get; set; }
        public string vrano { get; set; }
        public string vratype { get; set; }
        public string transactionType { get; set; }
        /// <summary>
        /// GetBalance rewrites debit and credit in place so that only the larger side stays: debit
        /// 100 with credit 30 becomes debit 70, credit 0, and debit 20 with credit 50 becomes debit
        /// 0, credit 30. GetBalanceCash swaps the sides first, so debit 100 with credit 30 ends as
        /// credit 70.
        /// </summary>
        public decimal? debit { get; set; }
        public decimal? credit { get; set; }
        /// <summary>
        /// The running balance after this line, debit less credit (see GlobalUtil).
        /// </summary>
        public decimal? balance { get; set; }
    }

    public class Invoice_BillWise_payment
    {
        public long party_id { get; set; }
        public string bill_no { get; set; }
        public string Purchase_bill_no { get; set; }
        public DateTime bill_dt { get; set; }
        public string bill_type { get; set; }
        public decimal? amount { get; set; }
        public decimal? balance { get; set; }
        public string balance_type { get; set; }
        public int? credit_period { get; set; }
        public int credit_days { get; set; }
        public DateTime? due_date { get; set; }
    }

    public class clsTaxReport
    {
        public string ref_no { get; set; }
        public string bill_no { get; set; }
        public DateTime? bill_dt { get; set; }
        public string type { get; set; }
        public string hsn_Code { get; set; }
        public long? head_id { get; set; }
        public long? group_id { get; set; }
        public string party { get; set; }
        public string party_GSTNo { get; set; }
        public decimal primary_tax_per { get; set; }
        public decimal primary_tax_amt { get; set; }
        public decimal sec_tax_per { get; set; }
        public decimal sec_tax_amt { get; set; }
        public decimal intra_tax_per { get; set; }
        public decimal intra_tax_amt { get; set; }
        public decimal additional_tax_per { get; set; }
        public decimal additional_tax_amt { get; set; }
        public decimal additional_tax_qty_rate { get; set; }
        public decimal additional_tax_qty_amt { get; set; }
        public decimal amount { get; set; }
        public decimal tax_before_amount { get; set; }
        public decimal discount { get; set; }
        public short is_tax_inclusive { get; set; }
    }

    public class Sales_address
    {
        public string Name { get; set; }
        public long bill_no { get; set; }
        public DateTime? bill_dt { get; set; }
        public string type { get; set; }
    }

    /// <summary>
    /// The restaurant host reads this from a plug-in event. It prints Loc_Id as the order's table
    /// and the count of EstimationDetails, counting a null list as no lines.
    /// </summary>
    public class Estimation_header
    {
        public long Loc_Id { get; set; }
        public long bill_no { get; set; }
        public DateTime? bill_dt { get; set; }
        public List<Estimation_details> EstimationDetails { get; set; }
    }

    public class Estimation_details
    {
        public long id { get; set; }
        public long? Head_Id { get; set; }
        public long bill_no { get; set; }
        public long Item_Id { get; set; }
        public decimal? rate { get; set; }
        public decimal qty { get; set; }
        public string splFld1 { get; set; }
        public string splFld2 { get; set; }
    }

    public class Brokerage
    {
        public long Id { get; set; }
        public string name { get; set; }
        public long Branch_Id { get; set; }
        public bool is_deleted { get; set; }
    }

    public class Users
    {
        public long Id { get; set; }
        public string Username { get; set; }
        public long? Default_Loc_Id { get; set; }
    }

    public class Locations
    {
        public long Id { get; set; }
        public string name { get; set; }
        public string splFld1 { get; set; }
        public string splFld2 { get; set; }
    }

    /// <summary>
    /// One choice of a pick list.
    /// </summary>
    public class ChoiceList
    {
        public int Id { get; set; }
        public string Code { get; set; }
        public string DisplayName { get; set; }
    }
}
