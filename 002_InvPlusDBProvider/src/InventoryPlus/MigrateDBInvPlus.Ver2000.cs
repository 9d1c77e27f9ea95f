/*
 * Upgrades the application's SQLite data file to a new schema version and records that version in
 * the company table. A backup is taken first, then one connection and transaction run three
 * guarded steps. Each step runs only while its marker column is missing. The steps add columns,
 * seed parameters, reports and sync settings, and backfill payment heads and opening-balance
 * cashbook rows. The version is written only after all three steps.
 */
using Business.Data;
using Common;
using Common.Utilities;
using Dapper;
using InvPlusDBProvider;
using LocalResources;
using NLog;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Globalization;
using System.Linq;
using System.Text;

namespace InventoryPlus
{
    public partial class MigrateDBInvPlus
    {
        /// <summary>
        /// Upgrades the file to this version in three steps, each run only while its marker column
        /// is missing, so the method can run again on a file that has already moved past some
        /// steps. All steps share one transaction; if any statement throws, the whole transaction
        /// is rolled back, the version stays unchanged and the exception reaches the caller.
        /// </summary>
        public void updateToVer2000(string ver)
        {
            // The backup name is the version with dots replaced by dashes, so "2.0" becomes "2-0".
            // It is taken before the connection opens, so it holds the file as it was before any
            // change.
            takeBackupOfDataFile(ver.Replace(".", "-"));
            using (SQLiteConnection cn = new SQLiteConnection(DbInstnace.ConnectionString))
            {
                cn.Open();
                using (SQLiteTransaction tran = cn.BeginTransaction())
                {
                    try
                    {
                        var locationsColumns = cn.Query<dynamic>("PRAGMA table_info(Locations)");
                        if (locationsColumns != null)
                            if (locationsColumns.Where(s => s.name == "under").Count() == 0)
                            {
                                // New columns added this way are NULL in every existing row.
                                cn.Execute("alter TABLE Locations ADD under INTEGER; ");

                                cn.Execute("alter TABLE Items ADD is_disabled BOOLEAN; ");

                                cn.Execute("alter TABLE Tax_Informations ADD compound_additional_tax BOOLEAN; ");

                                cn.Execute("alter TABLE Tax_Informations ADD tax_on_profit BOOLEAN; ");

                                cn.Execute("alter TABLE Estimation_details ADD batch_dt DATETIME; ");
                                cn.Execute("alter TABLE Estimation_details ADD Unique_Batch_ID VARCHAR (100); ");

                                // Parameters are written with fixed ids 47 and 48. Only the step
                                // guard keeps these inserts from running a second time.
                                cn.Execute(@"INSERT INTO SystemParameter ( SystemParameterID, Code, Name, Value,Description, AllowApplicationEdit,UsedInModule,SortOrder,modifiedBy ) VALUES ( 47,  'EnableStockHandlingInSalesOrder', 'Enable Stock handling in Sales Order screen','0', 'Enable Stock handling in Sales Order screen', '0', '-1',-1,1 ); ");

                                cn.Execute(@"INSERT INTO SystemParameter ( SystemParameterID, Code, Name, Value,Description, AllowApplicationEdit,UsedInModule,SortOrder,modifiedBy ) VALUES ( 48,  'EnableTaxOnFreeQty', 'Enable tax on free quantity','0', 'Enable tax on free quantity', '0', '-1',-1,1 ); ");
                                
                                cn.Execute("alter TABLE Sales_payment ADD Head_Id INTEGER; ");

                                // A correlated subquery fills head_id from the sales_header row
                                // that matches on branch, bill number, bill date and type.
                                // Payments with no matching header get NULL.
                                cn.Execute(@"update Sales_payment set head_id=(SELECT sh.head_id  FROM sales_header sh
                                            WHERE sh.Branch_Id=  Sales_payment.Branch_Id and  sh.bill_no=Sales_payment.bill_no and sh.bill_dt=Sales_payment.bill_dt and sh.type=Sales_payment.type)");

                                // The index is rebuilt to add Head_Id as its last column. DROP
                                // INDEX has no IF EXISTS, so a missing index makes this throw and
                                // the whole upgrade roll back.
                                cn.Execute(@"DROP INDEX coverindexSales_payment_mode;
                                            CREATE INDEX coverindexSales_payment_mode ON Sales_payment (
                                            bill_no,bill_dt,type,payment_mode_id,Branch_Id,Head_Id);");

                                // Only Period is selected, so the other company properties keep
                                // their defaults. Period's date becomes the date of every
                                // opening-balance cashbook row.
                                var companyRow = cn.Query<company>("select Period from company limit 1").FirstOrDefault();

                                // Only heads not flagged as deleted get an opening-balance row.
                                var hds = cn.Query<Heads>("select * from Heads where is_deleted=0").ToList();

                                if (hds != null)
                                {
                                    foreach (var h in hds)
                                    {
                                        try
                                        {
                                            cashbook ob = new cashbook();
                                            // An obtype of exactly "CR" puts the balance in
                                            // credit; any other value, null included, puts it in
                                            // debit. A null ob counts as 0. For example, ob 250
                                            // with obtype "DR" gives debit 250, and the unset
                                            // credit is written as 0.
                                            if (h.obtype == "CR")
                                                ob.credit = h.ob ?? 0;
                                            else
                                                ob.debit = h.ob ?? 0;
                                            ob.vrano = "";
                                            ob.vratype = "OB";
                                            var sbob = new StringBuilder();
                                            // Amounts are formatted with the invariant culture, so
                                            // the decimal separator stays a dot on every machine:
                                            // 1234.5 is written as "1234.5", never "1234,5".
                                            // Branch_Id is fixed at 1. Missing audit dates fall
                                            // back to the current time, and missing user ids fall
                                            // back to 1.
                                            sbob.AppendLine(" insert into cashbook (Branch_Id,date, Head_Id, debit, credit,  vrano, vratype,createdOn,createdBy, modifiedBy, modifiedOn) values (1, date('" + companyRow.Period.Date.ConvertToDbStringDateOnly() + "'), " + h.Head_Id.ToString() + ", " + ob.debit.GetValueOrDefault(0).ToString(CultureInfo.InvariantCulture) + "," + ob.credit.GetValueOrDefault(0).ToString(CultureInfo.InvariantCulture) + ", '" + ob.vrano + "', '" + ob.vratype + "', datetime('" + (h.createdOn ?? DateTime.Now).ConvertToDbString() + "'), " + (h.createdBy ?? 1).ToString() + ", " + (h.modifiedBy ?? 1).ToString() + ", datetime('" + (h.modifiedOn ?? DateTime.Now).ConvertToDbString() + "') );");
                                            cn.Execute(sbob.ToString());
                                        }
                                        catch (Exception ex)
                                        {
                                            // A failure for one head is logged and the loop moves
                                            // on. Some heads can therefore lack an opening-balance
                                            // row while the upgrade still commits.
                                            _logger.Error(ex);
                                        }
                                    }
                                }

                                // Sync_Module is dropped and rebuilt with ids 1 to 25, all
                                // enabled, so any earlier per-module settings are replaced.
                                cn.Execute(@"DROP TABLE IF EXISTS Sync_Module;
                                    CREATE TABLE Sync_Module (Id INTEGER PRIMARY KEY, Is_Enabled BOOLEAN);
                                    INSERT INTO Sync_Module (Id, Is_Enabled) VALUES (1, 1);
                                    INSERT INTO Sync_Module (Id, Is_Enabled) VALUES (2, 1);
                                    INSERT INTO Sync_Module (Id, Is_Enabled) VALUES (3, 1);
                                    INSERT INTO Sync_Module (Id, Is_Enabled) VALUES (4, 1);
                                    INSERT INTO Sync_Module (Id, Is_Enabled) VALUES (5, 1);
                                    INSERT INTO Sync_Module (Id, Is_Enabled) VALUES (6, 1);
                                    INSERT INTO Sync_Module (Id, Is_Enabled) VALUES (7, 1);
                                    INSERT INTO Sync_Module (Id, Is_Enabled) VALUES (8, 1);
                                    INSERT INTO Sync_Module (Id, Is_Enabled) VALUES (9, 1);
                                    INSERT INTO Sync_Module (Id, Is_Enabled) VALUES (10, 1);
                                    INSERT INTO Sync_Module (Id, Is_Enabled) VALUES (11, 1);
                                    INSERT INTO Sync_Module (Id, Is_Enabled) VALUES (12, 1);
                                    INSERT INTO Sync_Module (Id, Is_Enabled) VALUES (13, 1);
                                    INSERT INTO Sync_Module (Id, Is_Enabled) VALUES (14, 1);
                                    INSERT INTO Sync_Module (Id, Is_Enabled) VALUES (15, 1);
                                    INSERT INTO Sync_Module (Id, Is_Enabled) VALUES (16, 1);
                                    INSERT INTO Sync_Module (Id, Is_Enabled) VALUES (17, 1);
                                    INSERT INTO Sync_Module (Id, Is_Enabled) VALUES (18, 1);
                                    INSERT INTO Sync_Module (Id, Is_Enabled) VALUES (19, 1);
                                    INSERT INTO Sync_Module (Id, Is_Enabled) VALUES (20, 1);
                                    INSERT INTO Sync_Module (Id, Is_Enabled) VALUES (21, 1);
                                    INSERT INTO Sync_Module (Id, Is_Enabled) VALUES (22, 1);
                                    INSERT INTO Sync_Module (Id, Is_Enabled) VALUES (23, 1);
                                    INSERT INTO Sync_Module (Id, Is_Enabled) VALUES (24, 1);
                                    INSERT INTO Sync_Module (Id, Is_Enabled) VALUES (25, 1);");

                                // Removes stored layouts for the sales-invoice factory form type;
                                // the enum's integer value is concatenated into the statement.
                                cn.Execute("delete from Layout_Info where layout_type==" + (int)Common.FormType.SalesInvoiceFactory + ";");
                            }

                        // Step two is guarded by the column Sales_invoice.discount_coupon_amount.
                        var salesInvoiceColumns = cn.Query<dynamic>("PRAGMA table_info(Sales_invoice)");
                        if (salesInvoiceColumns != null)
                            if (salesInvoiceColumns.Where(s => s.name == "discount_coupon_amount").Count() == 0)
                            {
                                cn.Execute("alter TABLE Sales_invoice ADD discount_coupon_amount INTEGER;");
                                cn.Execute("alter TABLE Discount_Coupon ADD allow_multiple_discount BOOLEAN;");

                                cn.Execute("alter TABLE Item_groups ADD batch_SerialNo INTEGER;");
                                cn.Execute("alter TABLE Item_groups ADD auto_generate_batch_no_prefix VARCHAR(20);");

                                // Report rows use fixed ids 48 and 49, so the step guard again
                                // keeps them from being inserted twice.
                                cn.Execute("INSERT INTO Reports_Info(Id, name, report_type, file, draft_file, is_draft, permission, filename, modifiedBy, modifiedOn) VALUES(48, 'Physical Stock Verification Report', 4, NULL, NULL, NULL, 0, 'rptPhysicalStockVerificationReport.repx', 1, '2020-10-24 18:30:00');");

                                cn.Execute("INSERT INTO Reports_Info(Id, name, report_type, file, draft_file, is_draft, permission, filename, modifiedBy, modifiedOn) VALUES(49, 'Stock Journal Report', 4, NULL, NULL, NULL, 0, 'rptStockJournalReport.repx', 1, '2020-10-24 18:30:00');");

                                cn.Execute(@"CREATE TABLE IF NOT EXISTS Purchase_Item_Units (
                                        Item_Id INTEGER,
                                        Unit_Id INTEGER); ");

                                // The table is created with IF NOT EXISTS but the index is not. An
                                // existing index of this name makes the statement throw and the
                                // upgrade roll back.
                                cn.Execute(@"CREATE INDEX coverIndex_Purchase_Item_Units ON Purchase_Item_Units ( Item_Id );");
                            }

                        // Step three is guarded by the column Heads.Home_Branch_Id.
                        var headsColumns = cn.Query<dynamic>("PRAGMA table_info(Heads)");
                        if (headsColumns != null)
                            if (headsColumns.Where(s => s.name == "Home_Branch_Id").Count() == 0)
                            {
                                cn.Execute("alter TABLE Heads ADD Home_Branch_Id INTEGER;");
                                // Every existing head, deleted ones included, gets home branch 1,
                                // the same branch used for the opening-balance rows in step one.
                                cn.Execute("update heads set Home_Branch_Id=1;");

                                cn.Execute("alter TABLE Sales_header ADD old_ob NUMERIC;");
                                cn.Execute("alter TABLE Sales_header ADD old_obtype NVARCHAR (2);");

                                // Unlike parameters 47 and 48, this one starts enabled (value '1')
                                // and allows application edits.
                                cn.Execute(@"INSERT INTO SystemParameter ( SystemParameterID, Code, Name, Value,Description, AllowApplicationEdit,UsedInModule,SortOrder,modifiedBy ) VALUES ( 49,  'EnableCentralisedTraderBalance', 'Enable Centralised trader for multi branch','1', 'Enable Centralised trader account for multi branch', '1', '-1',-1,1 ); ");

                            }

                        // Runs even when all three steps were skipped, so a rerun still stamps the
                        // version. Dapper binds ver as the @ver parameter, and every company row
                        // is updated.
                        cn.Execute("update company  set application_vershion = @ver", new { ver });

                        // Nothing is kept until this commit; the vacuum after the using blocks
                        // runs only when it succeeds.
                        tran.Commit();
                    }
                    catch (Exception ex)
                    {
                        // The exception is logged and the transaction rolled back. The bare throw
                        // then passes the original exception and stack to the caller, so the
                        // vacuum is skipped.
                        _logger.Error(ex);
                        tran.Rollback();
                        throw;
                    }
                }
            }
            // The file is compacted after the connection is disposed, once the upgrade has
            // committed.
            DbInstnace.VACUUMdb();
        }

    }
}
