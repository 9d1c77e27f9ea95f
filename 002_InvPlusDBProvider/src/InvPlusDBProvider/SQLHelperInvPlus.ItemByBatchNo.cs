/*
 * Runs batch-number lookups by formatting SQL templates and querying them with Dapper on the
 * shared connection, returning the first row or null.
 */
using System;
using System.Linq;
using Dapper;
using NLog;
using LocalResources;


namespace InvPlusDBProvider
{
    public partial class SQLHelperInvPlus : IDBProvider.ISqlHelper
    {
        #region Batch
        public Int64? getItemByBatchNo(string batchNo)
        {
            // Doubling single quotes keeps any quote in the batch number inside the SQL string
            // literal.
            var data = DbInstnace.DbConnection.Query<Int64?>(string.Format(SQL_GetBarcodeByBatchNo, batchNo?.Replace("'", "''")));
            return data.FirstOrDefault();
        }
        #endregion

        #region Operation
        //Support for provider customFields

        public object getItemByBatchNoCustomFields(Int64 Item_Id, string batchNo)
        {
            var data = DbInstnace.DbConnection.Query<object>(string.Format(getItemByBatchNoCustomField ,Item_Id,batchNo?.Replace("'", "''")));
            // Returns null when no row matches.
            return data.FirstOrDefault();
        }
        #endregion

    }
}
