/*
 * Supplies SQL text for stock, batch, tax, GST, balance and product-load queries through read-only
 * properties, and runs the stock-by-quantity query for an item. The branch id is filled in lazily
 * from the global settings. The free-quantity helper returns an SQL fragment that reflects the
 * current default settings. getStockByQty builds a location filter, fills it into the stock query
 * and returns the single value the query yields.
 */
using System;
using Business.Data;
using Business.Data.Common;
using Dapper;
using IDBProvider;
using LocalResources;
using NLog;

namespace InvPlusDBProvider
{
    public partial class SQLHelperInvPlus : ISqlHelper
    {
      

         /// <summary>
         /// Zero means "not set", so reading it pulls the branch id from the global settings;
         /// assigning 0 makes the next read fall back to the global value again.
         /// </summary>
         long SelectedBranchId
        {
            get
            {
                if (_selectedBranchId == 0)
                {
                    _selectedBranchId = GlobalProperty.Instance.BranchId;
                }

                return _selectedBranchId;
            }
            set { _selectedBranchId = value; }
        }

      

        private static string IncludeFreeQty()
        {
            // Free quantity counts toward stock only when both settings are on; ifnull turns a
            // NULL qty_free into 0. Otherwise the literal 0 is returned, so the fragment still
            // works wherever it is placed in a query.
            if (GlobalProperty.Instance.DefaultSettings.enable_free_qty && GlobalProperty.Instance.DefaultSettings.free_qty_include_in_stock)
            {
                return " ifnull(qty_free,0) ";
            }
            return " 0 ";
        }
        /// <summary>
        /// Each property returns its backing query text unchanged.
        /// </summary>
        public string SQL_Stock_by_QTY { get { return _SQL_Stock_by_QTY; } }


        public string SQL_Stock_by_QTY_Amount { get { return _SQL_Stock_by_QTY_Amount; } }
        public string SQL_Stock_by_QTY_AllBatch { get { return _SQL_Stock_by_QTY_AllBatch; } }
        public string SQL_ExpireDateIncludeInBatch { get { return _SQL_ExpireDateIncludeInBatch; } }

        public string SQL_GetBarcodeByBatchNo { get { return _SQL_GetBarcodeByBatchNo; } }
        public string getItemByBatchNoCustomField { get { return _getItemByBatchNoCustomField; } }
        public string SQL_GetBatchInSalesInvoice { get { return _SQL_GetBatchInSalesInvoice; } }
        public string SQL_GetBatchInTransactions { get { return _SQL_GetBatchInTransactions; } }

        public string SQLTraderTransactionOB { get { return _SQLTraderTransactionOB; } }
        public string SQLTraderTransaction { get { return _SQLTraderTransaction; } }

        public string SQLTaxPer { get { return _SQLTaxPer; } }
        public string SQLTaxReport { get { return _SQLTaxReport; } }

        public string SQLCustomerBillwiseBalance { get { return _SQLCustomerBillwiseBalance; } }
        public  string SQLVendorBillwiseBalance { get { return _SQLVendorBillwiseBalance; } }

        public string SQLGSTHSN { get { return _SQLGSTHSN; } }
        public string  SQLGSTB2B { get { return _SQLGSTB2B; } }
        public string SQLGSTB2C { get { return _SQLGSTB2C; } }
        public string SQLGSTCDNR { get { return _SQLGSTCDNR; } }
        public string AnalyseCustomerReport { get { return _AnalyseCustomerReport; } }
        public string AnalyseOrderReport { get { return _AnalyseOrderReport; } }
        public string AnalyseProductReport { get { return _AnalyseProductReport; } }
        public string GetAllProuctsOnLoad { get { return _GetAllProuctsOnLoad; } }
        public string GetAllProuctsOnLoadBasic { get { return _GetAllProuctsOnLoadBasic; } }
        public string GetAllProuctFieldsOnLoad { get { return _GetAllProuctFieldsOnLoad; } }
        public string GetAllProuctFieldsOnLoadBasic { get { return _GetAllProuctFieldsOnLoadBasic; } }


        public decimal getStockByQty(Items selectedItem, string options = "")
        {
            // An empty options string limits the query to the item's default location, e.g.
            // default_Loc_Id 3 gives " and loc_id=3".
            if (options == "")
            {
                options = " and loc_id=" + selectedItem.default_Loc_Id.ToString();
            }

            // "ALL" in any letter case removes the location filter. Any other text is placed in
            // the query as given.
            if (options.ToUpper() == "ALL")
            {
                options = "";
            }
            
            // The item id and the filter fill the first and second format placeholders. The query
            // is logged, then run, and its scalar result comes back as a decimal.
            _logger.Trace(String.Format(SQL_Stock_by_QTY, selectedItem.Id, options));
            return DbInstnace.DbConnection.ExecuteScalar<decimal>(String.Format(SQL_Stock_by_QTY, selectedItem.Id, options));
        }
    }


   

    }
