/*
 * Turns each stock batch of one item into a sales-ledger row by running a formatted query keyed on
 * the item's Id. Item-level fields come from the passed item, and batch-level fields come from
 * each returned dynamic row.
 */
using IDBProvider;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Linq;
using Dapper;
using System.Data.SqlClient;
using NLog;
using Business.Data;
using System.Dynamic;

namespace InvPlusDBProvider
{
    public partial class SQLHelperInvPlus : ISqlHelper
    {
        /// <summary>
        /// Yields one row per batch and an empty list when the item has none; every row carries the
        /// item's Id, so rows differ only by batch fields. item_name joins name and packing with a
        /// space, so "Syrup" and "100ml" become "Syrup 100ml". Null numeric columns convert to 0,
        /// while a null batch_dt stays null.
        /// </summary>
        public List<Sales_Ledger> getBatchInSalesInvoice(Items selectedItem)
        {
            // A null batch rate falls back to the item's selling rate for both rate and
            // selling_rate.
            return DbInstnace.DbConnection.Query(string.Format(SQL_GetBatchInSalesInvoice, selectedItem.Id)).Select(s => new Sales_Ledger()
            {
                Id = selectedItem.Id,
                item_name = selectedItem.name+" "+selectedItem.packing,
                min_qty = selectedItem.reorder_level,
                rack_no = selectedItem.rack_no,
                qty = System.Convert.ToDecimal(s.qty),
                rate = System.Convert.ToDecimal(s.rate ?? selectedItem.selling_rate),
                selling_rate = System.Convert.ToDecimal(s.rate ?? selectedItem.selling_rate),
                mrp = System.Convert.ToDecimal(s.mrp),
                lc = System.Convert.ToDecimal(s.lc),
                discount = System.Convert.ToDecimal(s.discount),
                batch_no = s.batch_no,
                batch_dt = s.batch_dt == null ? null : System.Convert.ToDateTime(s.batch_dt),
                uom = s.uom,
                purchase_uom = s.uom

            }).ToList();
        }

    }
}
