/*
 * Holds the database helper, a selected branch id and the SQL text that the rest of
 * SQLHelperInvPlus works from: a set of query strings that start empty, and four fixed SELECT
 * statements that load the non-deleted item list joined to its item group and sorted by item name.
 * The full and Basic query pairs differ in barcode handling: the Basic forms return an empty
 * barcode and leave it out of the search text. The two-argument constructor stores the helper and
 * then hands the branch id to SetBranchId. An instance built with the empty constructor has no
 * database helper and a branch id of zero.
 */
using System.Linq;
using IDBProvider;
using Dapper;


namespace InvPlusDBProvider
{
    public partial class SQLHelperInvPlus : ISqlHelper
    {
        /// <summary>
        /// Public and settable, so callers can replace the helper after construction; the empty
        /// constructor leaves it null.
        /// </summary>
        public DBHelperInvPlus DbInstnace;

        /// <summary>
        /// A long field, so it is zero until something assigns it.
        /// </summary>
        long _selectedBranchId;




        /// <summary>
        /// These query strings start as empty strings rather than null, so concatenating them or
        /// checking their length works before any text is assigned.
        /// </summary>
        string _SQL_Stock_by_QTY = "";
        string _SQL_Stock_by_QTY_Amount = "";
        string _SQL_Stock_by_QTY_AllBatch = "";




        string _SQL_ExpireDateIncludeInBatch = "";
        string _SQL_GetBarcodeByBatchNo = "";
        string _getItemByBatchNoCustomField = "";

        //******* For TGridSales & Pharma ********
        string _SQL_GetBatchInSalesInvoice = "";

        //******* For TGridPurchase & Transfer ********
        string _SQL_GetBatchInTransactions = "";

        //******* For TGridSR & RQ ********
        string _SQLTraderTransactionOB = ""; //******* For TGridSR & RQ OB  ********
        string _SQLTraderTransaction = "";  //******* For TGridSR & RQ All ********
        string _SQLTaxPer = "";  //******* For TGridPurchase & Transfer & Sales ********

        string _SQLTaxReport = "";
        string _SQLCustomerBillwiseBalance = "";
        string _SQLVendorBillwiseBalance = "";

        string _SQLGSTHSN = "";
        string _SQLGSTB2B = "";
        string _SQLGSTB2C = "";
        string _SQLGSTCDNR = "";

        string _AnalyseCustomerReport = "";

        string _AnalyseOrderReport = "";

        string _AnalyseProductReport = "";

        /// <summary>
        /// Each nullable part is wrapped in ifnull because concatenating NULL with || yields NULL
        /// in SQL. For example, name 'Soap', packing '100g', barcode NULL, alias 'SP' and code 'S1'
        /// give name 'Soap 100g' and searchText 'Soap 100gSPS1', with no separators between the
        /// search parts. The inner join drops items whose group_id matches no item_groups row, and
        /// a missing unit, group or stock type falls back to 1.
        /// </summary>
        string _GetAllProuctsOnLoad = "select i.Id, trim((ifnull(name,'') ||' '||  ifnull(packing,''))) as name," +
               "((ifnull(name,'') ||' '||  ifnull(packing,''))  ||  ifnull(barcode,'') ||  ifnull(alias,'') ||  ifnull(code,'') ) as searchText," +
               "ifnull(i.code,'') as code,ifnull(i.barcode,'') as barcode,ifnull(i.rack_no,'') as rack_no,ifnull(i.alias,'') as alias," +
               "ifnull(i.unit,1) as unit, ifnull(i.group_Id,1) as group_Id, ifnull(ig.group_name,'') as gpname, ifnull(ig.stock_type,1) as stock_type," +
               "category_Id from items i inner join item_groups ig on i.group_id=ig.id where i.is_deleted=0 order by i.name";

        /// <summary>
        /// Returns the same rows as the query above, but barcode comes back as an empty string and
        /// is not part of searchText, so a barcode typed into a search finds nothing through this
        /// query.
        /// </summary>
        string _GetAllProuctsOnLoadBasic = "select i.Id, trim((ifnull(name,'') ||' '||  ifnull(packing,''))) as name," +
               "((ifnull(name,'') ||' '||  ifnull(packing,'')) ||  ifnull(alias,'') ||  ifnull(code,'') ) as searchText," +
               "ifnull(i.code,'') as code,'' as barcode,ifnull(i.rack_no,'') as rack_no,ifnull(i.alias,'') as alias," +
               "ifnull(i.unit,1) as unit, ifnull(i.group_Id,1) as group_Id, ifnull(ig.group_name,'') as gpname, ifnull(ig.stock_type,1) as stock_type," +
               "category_Id from items i inner join item_groups ig on i.group_id=ig.id where i.is_deleted=0 order by i.name";

        /// <summary>
        /// Extends the item list with the full item record. Unlike the shorter query, stock_type
        /// falls back to an empty string and category_Id to 1, while the remaining extra columns
        /// come back as stored, NULL included.
        /// </summary>
        string _GetAllProuctFieldsOnLoad = "select i.Id, trim((ifnull(name,'') ||' '||  ifnull(packing,''))) as name,((ifnull(name,'') ||' '||  ifnull(packing,''))  ||  ifnull(barcode,'') ||  ifnull(alias,'') ||  ifnull(code,'') ) as searchText," +
                          " trim((ifnull(i.name,'') ||' '||  ifnull(packing,''))) as name,ifnull(i.code,'') as code,ifnull(i.barcode,'') as barcode,ifnull(i.rack_no,'') as rack_no,ifnull(i.alias,'') as alias," +
                          "ifnull(i.unit,1) as unit, ifnull(i.group_Id,1) as group_Id, ifnull(ig.group_name,'') as gpname, ifnull(ig.stock_type,'') as stock_type," +
                          "ifnull(category_Id,1) as category_Id,hsn_Code,packing, lc, reorder_level, max_level, purchase_unit, sales_unit, avg_wt, stock_value, i.modifiedBy, i.modifiedOn," +
                          "allow_Nill_Stock, fld1, fld2,fld3,  fld4,fld5, fld6, fld7, fld8, fld9, fld10,  photo, free_qty_pack,  free_qty_pack_issue, splFld1, splFld2, splFld3, splFld4,  splFld5,  default_Loc_Id," +
                          "last_purchased_vendor_Id, mfgBy from items i inner join item_groups ig on i.group_id=ig.id where i.is_deleted=0 order by i.name";
        /// <summary>
        /// Full-record form without barcode: barcode is an empty string and searchText is built
        /// from name, packing, alias and code only.
        /// </summary>
        string _GetAllProuctFieldsOnLoadBasic = "select i.Id,trim((ifnull(name,'') ||' '||  ifnull(packing,''))) as name,((ifnull(name,'') ||' '||  ifnull(packing,''))  ||  ifnull(alias,'') ||  ifnull(code,'') ) as searchText," +
                          " trim((ifnull(i.name,'') ||' '||  ifnull(packing,''))) as name,ifnull(i.code,'') as code,'' as barcode,ifnull(i.rack_no,'') as rack_no,ifnull(i.alias,'') as alias," +
                          "ifnull(i.unit,1) as unit, ifnull(i.group_Id,1) as group_Id, ifnull(ig.group_name,'') as gpname, ifnull(ig.stock_type,'') as stock_type," +
                          "ifnull(category_Id,1) as category_Id,hsn_Code,packing, lc, reorder_level, max_level, purchase_unit, sales_unit, avg_wt, stock_value, i.modifiedBy, i.modifiedOn," +
                          "allow_Nill_Stock, fld1, fld2,fld3,  fld4,fld5, fld6, fld7, fld8, fld9, fld10,  photo, free_qty_pack,  free_qty_pack_issue, splFld1, splFld2, splFld3, splFld4,  splFld5,  default_Loc_Id," +
                          "last_purchased_vendor_Id, mfgBy from items i inner join item_groups ig on i.group_id=ig.id where i.is_deleted=0 order by i.name";
        /// <summary>
        /// Leaves DbInstnace null and the branch id at its default of zero, since SetBranchId is
        /// not called here.
        /// </summary>
        public SQLHelperInvPlus()
        {

        }

        public SQLHelperInvPlus(DBHelperInvPlus dbInstnace, long branchId)
        {
            // DbInstnace is assigned before SetBranchId runs, so the helper is already in place
            // when the branch id is handed over.
            this.DbInstnace = dbInstnace;
            this.SetBranchId(branchId);
        }
    }
}
