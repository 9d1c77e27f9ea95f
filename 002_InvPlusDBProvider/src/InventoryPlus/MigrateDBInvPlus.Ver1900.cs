/*
 * Upgrades one company SQLite database file by running groups of schema changes and seed rows
 * inside a single transaction, after taking a file backup. Each group is guarded by its own check,
 * either a missing column or a missing parameter or field row, so running the method again skips
 * groups already applied. Only the final version stamp runs unconditionally. One group also scans
 * the other .ims files in the same folder and records which of them hold the previous and next
 * financial year of the same company. Any error rolls back the whole transaction and is rethrown;
 * after a commit the file is vacuumed.
 */
using Business.Data;
using Business.Data.Common;
using Common.Utilities;
using Dapper;
using System;
using System.Data;
using System.Data.SQLite;
using System.Linq;

namespace InventoryPlus
{
    public partial class MigrateDBInvPlus
    {
        /// <summary>
        /// ver is written into company.application_vershion at the end, and a copy with dots turned
        /// into dashes labels the backup, so "1.9.0" becomes "1-9-0". A null ver throws at the
        /// Replace call before anything is backed up or opened.
        /// </summary>
        public void updateToVer1900(string ver)
        {
            // The backup is taken before the connection opens and outside the transaction, so it
            // holds the file exactly as it was before any group ran.
            takeBackupOfDataFile(ver.Replace(".", "-"));
            using (var conn = new SQLiteConnection(DbInstnace.ConnectionString))
            {
                conn.Open();
                // SQLite keeps one transaction per connection. Every statement below runs on conn
                // and falls inside this transaction, even though trans is never passed to Dapper.
                using (var trans = conn.BeginTransaction())
                {
                    try
                    {
                        var columns = conn.Query(@"PRAGMA table_info(Purchase_invoice)");
                        if (columns != null)
                        {
                            if (columns.Where(s => s.name == "selling_rate").Count() == 0)
                            {
                                // The next three statements depend on their order. selling_rate
                                // takes the old rate first, then rate takes the old lc, and only
                                // then is lc recomputed. Running them in another order would
                                // overwrite a value before it is copied.
                                conn.Execute(@"alter TABLE Purchase_invoice ADD selling_rate NUMERIC; ");
                                conn.Execute(@"update Purchase_invoice set selling_rate=rate; ");
                                conn.Execute(@"update Purchase_invoice set rate=lc; ");

                                // lc loses the per-unit discount and, unless tax_included is 1,
                                // the per-unit sum of all five tax amounts. For example, lc 110,
                                // discount 20, qty 4, tax_included 0, vat_amt 8 and sec_tax_amt 8
                                // gives 110 - (20/4 + 16/4) = 101.
                                conn.Execute(@"update Purchase_invoice set lc=(ifnull(lc,0)- ((ifnull(discount,0)/qty)+ CASE WHEN tax_included=1 THEN 0 else (ifnull(vat_amt,0)+ifnull(sec_tax_amt,0)+ifnull(inter_tax_amt,0)+ifnull(additional_tax_amt,0)+ifnull(additional_tax_qty_amt,0))/ifnull(qty,1) END)); ");

                                // FieldID 52 registers selling_rate in FieldList. The third group
                                // later adds FieldID 52 to file template 1.
                                conn.Execute(@"INSERT INTO FieldList (FieldID, FieldTypeID, FieldName, SourceTable, DisplayFieldName, createdBy, createdOn, modifiedBy, modifiedOn, IsActive, Description, FieldDataType, is_deleted) VALUES (52, 1, 'selling_rate', 'Purchase_invoice', 'Selling Rate', 1, '2018-04-06 17:20:41', 1, '2018-04-06 17:20:41', 1, NULL, 'N', 0); ");

                                // Reports_Info is rebuilt rather than altered, copying each column
                                // by name into the new layout. more_info is absent from the copy
                                // list and starts out NULL for every existing report. The
                                // foreign_keys pragmas change nothing here: SQLite ignores that
                                // pragma inside an open transaction.
                                conn.Execute(@"PRAGMA foreign_keys = 0;
                                        CREATE TABLE sqlitestudio_temp_table AS SELECT *   FROM Reports_Info;
                                        DROP TABLE Reports_Info;
                                        CREATE TABLE Reports_Info (
                                            Id          INTEGER       PRIMARY KEY,
                                            name        VARCHAR (50),
                                            report_type INTEGER,
                                            file        BLOB,
                                            draft_file  BLOB,
                                            is_draft    BOOLEAN,
                                            permission  VARCHAR (50)  DEFAULT (0),
                                            filename    VARCHAR (100),
                                            more_info    VARCHAR (50),
                                            modifiedBy  INTEGER,
                                            modifiedOn  DATETIME      DEFAULT (datetime('now', 'localtime') ) 
                                        );

                                        INSERT INTO Reports_Info (
                                                                     Id,
                                                                     name,
                                                                     report_type,
                                                                     file,
                                                                     draft_file,
                                                                     is_draft,
                                                                     permission,
                                                                     filename,
                                                                     modifiedBy,
                                                                     modifiedOn
                                                                 )
                                                                 SELECT Id,
                                                                        name,
                                                                        report_type,
                                                                        file,
                                                                        draft_file,
                                                                        is_draft,
                                                                        permission,
                                                                        filename,
                                                                        modifiedBy,
                                                                        modifiedOn
                                                                   FROM sqlitestudio_temp_table;
                                                                    DROP TABLE sqlitestudio_temp_table;
                                                                    PRAGMA foreign_keys = 1; ");
                                // Reports_Info_More links extra report files to a report through
                                // report_ID. The table has no IF NOT EXISTS, so an existing table
                                // of that name makes this statement throw and rolls back the whole
                                // upgrade.
                                conn.Execute(@"CREATE TABLE Reports_Info_More (
                                        Id          INTEGER      PRIMARY KEY AUTOINCREMENT,
                                        name        VARCHAR(50),
                                        report_ID   INTEGER,
                                        file        BLOB,
                                        permission  VARCHAR(50),
                                        more_info    VARCHAR (50),
                                        modifiedBy  INTEGER,
                                        modifiedOn  DATETIME     DEFAULT(datetime('now', 'localtime'))); ");
                                conn.Execute(@"CREATE INDEX [ConverIndex-ReportType-Reports_Info_More] ON Reports_Info_More (report_ID);");
                                // Of the rows carried over by the rebuild, only report 6 gets a
                                // more_info value; the others keep NULL.
                                conn.Execute(@"update Reports_Info set more_info='48' where id=6; ");
                                conn.Execute(@"update Reports_Info set name='Journal' where id=9; ");
                                // The Id is given explicitly, so an existing Reports_Info row with
                                // Id 45 breaks the primary key and aborts the upgrade.
                                conn.Execute(@"INSERT INTO Reports_Info(Id, name, report_type, file, draft_file, is_draft, permission, filename, more_info, modifiedBy, modifiedOn) VALUES(45, 'A4 paper (65 labels)', 2, NULL, NULL, NULL, 0, 'rptA4Paper(65labels).repx', '65', 1, '2019-01-19 18:30:00');");
                                // The table may already exist, but the ALTER below runs either
                                // way. SQLite rejects a duplicate column, so a table that already
                                // has version_type aborts the upgrade.
                                conn.Execute(@"CREATE TABLE if not exists Reports_Info_version (
                                            report_Id    INTEGER,
                                            file         BLOB,
                                            modifiedBy   INTEGER,
                                            modifiedOn   DATETIME DEFAULT(datetime('now', 'localtime')));  ");
                                conn.Execute(@"alter TABLE Reports_Info_version ADD version_type INTEGER; ");
                                // The index is dropped and created again so that its column list
                                // includes version_type. A previous index under the same name did
                                // not cover that column.
                                conn.Execute(@"drop index IF EXISTS coverindex_Reports_Info_version; ");
                                conn.Execute(@"CREATE INDEX if not exists coverindex_Reports_Info_version ON Reports_Info_version (report_Id,version_type, modifiedOn);");
                                // Parameters 37 to 40 are inserted without an existence check.
                                // They rely on the selling_rate gate to run only once, and each
                                // one is marked editable by the application ('1').
                                conn.Execute(@"INSERT INTO SystemParameter ( SystemParameterID, Code, Name, Value,Description, AllowApplicationEdit,UsedInModule,SortOrder,modifiedBy ) VALUES ( 37,  'WaterMarkOriginal', 'Original WaterMark','Original', 'Watermark on print', '1', '-1',-1,1 ); ");
                                conn.Execute(@"INSERT INTO SystemParameter ( SystemParameterID, Code, Name, Value,Description, AllowApplicationEdit,UsedInModule,SortOrder,modifiedBy ) VALUES ( 38,  'WaterMark2ndCopy', '2nd Copy WaterMark','Duplicate', 'Watermark on 2nd copy print', '1', '-1',-1,1 ); ");
                                conn.Execute(@"INSERT INTO SystemParameter ( SystemParameterID, Code, Name, Value,Description, AllowApplicationEdit,UsedInModule,SortOrder,modifiedBy ) VALUES ( 39,  'WaterMark3ndCopy', '3nd Copy WaterMark','Duplicate', 'Watermark on 3rd copy print', '1', '-1',-1,1 ); ");
                                conn.Execute(@"INSERT INTO SystemParameter ( SystemParameterID, Code, Name, Value,Description, AllowApplicationEdit,UsedInModule,SortOrder,modifiedBy ) VALUES ( 40,  'DisplayAsWaterMark', 'Display As WaterMark','1', 'Display text as watermark', '1', '-1',-1,1 ); ");
                            }
                        }


                        // The second group is gated only on Heads.note, yet it also changes
                        // Estimation_details, Item_groups, Brokerage, company and the report list.
                        // If any one of those ALTERs fails, the whole upgrade fails.
                        columns = conn.Query(@"PRAGMA table_info(Heads)");
                        if (columns != null)
                        {
                            if (columns.Where(s => s.name == "note").Count() == 0)
                            {
                                conn.Execute(@"alter TABLE Heads ADD note VARCHAR(5000);");
                                conn.Execute(@"alter TABLE Heads ADD max_credit_limit NUMERIC;");
                                conn.Execute(@"INSERT INTO Label_Info (Screen_Name, Lable_Name, Label_Value, Edited_Value, Description, modifiedBy, modifiedOn) VALUES ('Product Details', 'Mfg_By', 'Mfg By', 'Mfg By', 'Manufactured By', 1, '2019-03-25 14:18:04'); ");
                                // The new 'Brokerage' group has a fixed Id of 45 and is placed
                                // under 'Expenses (Indirect)' with BS_GROUP 'P'.
                                conn.Execute(@"INSERT INTO Heads_groups (Id, Group_Name, PRNT_GRP, BS_GROUP) VALUES (45, 'Brokerage', 'Expenses (Indirect)', 'P');");
                                conn.Execute(@"alter TABLE Estimation_details ADD createdBy INTEGER;");
                                conn.Execute(@"alter TABLE Estimation_details ADD createdOn DATETIME;");
                                conn.Execute(@"alter TABLE Estimation_details ADD modifiedBy INTEGER;");
                                conn.Execute(@"alter TABLE Estimation_details ADD modifiedOn DATETIME;");
                                conn.Execute(@"alter TABLE Item_groups ADD packing_label VARCHAR(50);");
                                conn.Execute(@"alter TABLE Item_groups ADD hide_batch_dt BOOLEAN;");
                                conn.Execute(@"alter TABLE Item_groups ADD auto_generate_batch_no BOOLEAN;");
                                conn.Execute(@"alter TABLE Item_groups ADD auto_generate_batch_no_format VARCHAR(50);");
                                // packing_label has no default. Only the Item_groups rows that
                                // exist now get 'Packing'; rows added later stay NULL unless the
                                // code inserting them sets it.
                                conn.Execute(@"update Item_groups set packing_label='Packing';");
                                conn.Execute(@"INSERT INTO SystemParameter ( SystemParameterID, Code, Name, Value,Description, AllowApplicationEdit,UsedInModule,SortOrder,modifiedBy ) VALUES ( 41,  'CustomerNoteTemplate', 'Customer Note Template','', 'Customer Note Template', '1', '-1',-1,1 ); ");
                                conn.Execute(@"alter TABLE Brokerage ADD Head_Id_Tag_Customer INTEGER;");
                                // SQLite evaluates every right-hand side of an UPDATE against the
                                // old row. Head_Id_Tag_Customer therefore receives Head_Id before
                                // Head_Id is zeroed: a row with Head_Id 12 ends with
                                // Head_Id_Tag_Customer 12 and Head_Id 0.
                                conn.Execute(@"update Brokerage set Head_Id_Tag_Customer=Head_Id,Head_Id=0;");
                                // FYDBPrevious and FYDBNext hold the file names of the
                                // neighbouring year databases, filled by the folder scan below.
                                conn.Execute(@"alter TABLE company ADD FYDBPrevious VARCHAR (5000); ");
                                conn.Execute(@"alter TABLE company ADD FYDBNext VARCHAR (5000); ");
                                // The company row is reloaded from this connection so that Period
                                // and CompanyIdentity, used below to match neighbouring year
                                // files, are read from the database being upgraded. A database
                                // with no company row leaves this null; the Period access inside
                                // the per-file try below then throws there and skips that file.
                                GlobalProperty.Instance.CompanySettings = conn.Query<company>("select * from company").FirstOrDefault();
                                // Every .ims file in the current database's folder is a candidate
                                // year file. Files in other folders are never found.
                                var databaseFolder = new System.IO.DirectoryInfo(System.IO.Path.GetDirectoryName(DbInstnace.DBCompanyNamePath));
                                foreach (System.IO.FileInfo file in databaseFolder.GetFiles("*.ims"))
                                {
                                    // Any failure for one file, such as a file that is not SQLite,
                                    // has no company table, or hits null settings, lands in the
                                    // empty catch. That file is skipped, the loop goes on, and the
                                    // upgrade is never rolled back for it.
                                    try
                                    {
                                        // The own file is skipped by an exact, case-sensitive path
                                        // comparison. A spelling that differs would still not
                                        // link, because the strict < and > Period filters cannot
                                        // match the file's own Period.
                                        if (file.FullName == DbInstnace.DBCompanyNamePath)
                                            continue;
                                        // A separate helper is pointed at the other file only to
                                        // build a connection string for it. The main connection
                                        // and its transaction are left untouched.
                                        var dbHelper = new InvPlusDBProvider.DBHelperInvPlus();
                                        dbHelper.DBCompanyNamePath = file.FullName;
                                        using (var conn1 = new SQLiteConnection(dbHelper.ConnectionString))
                                        {
                                            conn1.Open();
                                            // The query reads one company row whose Period is
                                            // strictly earlier than the current one. With LIMIT 1
                                            // and no ORDER BY, a file holding several such rows
                                            // yields whichever one SQLite returns first.
                                            var fyPrevYear = conn1.Query<company>("select CompanyIdentity,Period from company where Period < date('" + GlobalProperty.Instance.CompanySettings.Period.ConvertToDbStringDateOnly() + "') limit 1").FirstOrDefault();
                                            // Only files of the same company count. Both
                                            // identities must match, and a blank identity in the
                                            // other file rules it out.
                                            if (fyPrevYear != null && !string.IsNullOrWhiteSpace(fyPrevYear.CompanyIdentity) && fyPrevYear.CompanyIdentity == GlobalProperty.Instance.CompanySettings.CompanyIdentity)
                                            {
                                                // The earlier Period must fall on exactly the same
                                                // day one year back, comparing date parts only. A
                                                // Period one day off does not link, and a leap day
                                                // maps to the last day of February.
                                                if ((GlobalProperty.Instance.CompanySettings.Period.Date).AddYears(-1) == fyPrevYear.Period.Date) {
                                                    // The UPDATE has no WHERE clause, so it sets every
                                                    // company row. It stores only the file name, without
                                                    // the folder, and it runs on conn inside the
                                                    // transaction. If several files match, the one
                                                    // enumerated last wins.
                                                    conn.Execute(@"update company set FYDBPrevious=@fileName", new { fileName = System.IO.Path.GetFileName(dbHelper.DBCompanyNamePath) });
                                                }
                                            }
                                            // The next-year check mirrors the previous-year one,
                                            // using a Period strictly later than the current one
                                            // and exactly one year ahead.
                                            var fyNextYear = conn1.Query<company>("select CompanyIdentity,Period from company where Period > date('" + GlobalProperty.Instance.CompanySettings.Period.ConvertToDbStringDateOnly() + "') limit 1").FirstOrDefault();
                                            if (fyNextYear != null && !string.IsNullOrWhiteSpace(fyNextYear.CompanyIdentity) && fyNextYear.CompanyIdentity == GlobalProperty.Instance.CompanySettings.CompanyIdentity)
                                            {
                                                if ((GlobalProperty.Instance.CompanySettings.Period.Date).AddYears(1) == fyNextYear.Period.Date)
                                                {
                                                    conn.Execute(@"update company set FYDBNext=@fileName", new { fileName = System.IO.Path.GetFileName(dbHelper.DBCompanyNamePath) });
                                                }
                                            }
                                            conn1.Close();
                                        }
                                    }
                                    catch { }
                                }
                                // Reports 46 and 47 leave out more_info, so it stays NULL. Their
                                // fixed Ids must be free, or the insert aborts the upgrade.
                                conn.Execute(@"INSERT INTO Reports_Info(Id, name, report_type, file, draft_file, is_draft, permission, filename, modifiedBy, modifiedOn) VALUES(46, 'Customers List', 4, NULL, NULL, NULL, 0, 'CustomersList.repx', 1, '2019-04-05 18:30:00');");
                                conn.Execute(@"INSERT INTO Reports_Info(Id, name, report_type, file, draft_file, is_draft, permission, filename, modifiedBy, modifiedOn) VALUES(47, 'Coupons List', 4, NULL, NULL, NULL, 0, 'CouponsList.repx', 1, '2019-04-05 18:30:00');");

                            }
                        }

                        // The third group is gated on SystemParameter 42. count(*) comes back as a
                        // 64-bit integer, hence Query<long>. The single result row makes
                        // FirstOrDefault the count itself.
                        if (conn.Query<long>(@"select count(*) from SystemParameter where SystemParameterID=42").FirstOrDefault() == 0)
                        {

                            conn.Execute(@"INSERT INTO SystemParameter ( SystemParameterID, Code, Name, Value,Description, AllowApplicationEdit,UsedInModule,SortOrder,modifiedBy ) VALUES ( 42,  'EnableAuditTrial', 'Enable Audit Trial','1', 'Enable Audit Trial for all transactions', '1', '-1',-1,1 ); ");
                            conn.Execute(@"INSERT INTO SystemParameter ( SystemParameterID, Code, Name, Value,Description, AllowApplicationEdit,UsedInModule,SortOrder,modifiedBy ) VALUES ( 43,  'EnableCompositTaxScheme', 'Enable Tax Composit scheme','0', 'Enable Tax Composit scheme for GST Taxation', '1', '-1',-1,1 ); ");
                            // This template row uses FieldID 52, which the first group inserted
                            // into FieldList, at sequence position 19.
                            conn.Execute(@"INSERT INTO FileTemplateDetails (FileTemplateID, FieldID, Seq, IsMandatory, IsActive, ColumnDisplayName, createdBy, createdOn, modifiedBy, modifiedOn) VALUES (1, 52, 19, 0, 1, 'Selling Rate', 1, '2019-04-28 17:20:41', 1, '2019-04-28 17:20:41'); ");
                            // Report 35 is renamed here and retyped in the fourth group. Each
                            // change depends on its own gate.
                            conn.Execute(@"update Reports_Info set name='Purchase/Return Note' where Id=35;");
                            // The old table is dropped together with any rows it held. Nothing
                            // from it is copied into Audit_Trial.
                            conn.Execute(@"DROP TABLE if exists Deleted_histroy; ");
                            // Rows added without Operation get 2, and rows added without Branch_Id
                            // get 1.
                            conn.Execute(@"CREATE TABLE IF NOT EXISTS Audit_Trial (
                                        Module_type INTEGER,
                                        Branch_Id   INTEGER   DEFAULT (1),
                                        ref_no      VARCHAR (50),
                                        ref_date    DATETIME,
                                        ref_type    VARCHAR (20),
                                        Operation   INTEGER  DEFAULT (2), 
                                        modifiedOn  DATETIME,
                                        modifiedBy  INTEGER,
                                        short_note  VARCHAR (500),
                                        auditTrail  VARCHAR (5000)); ");
                            // This is a plain ALTER, so a dob column that is already present makes
                            // it throw and rolls back everything done so far.
                            conn.Execute(@"alter TABLE Sales_address ADD dob DATETIME;");

                        }

                        // The fourth group is gated on Purchase_header.createdBy. It also adds the
                        // same pair of columns to PO_header.
                        columns = conn.Query(@"PRAGMA table_info(Purchase_header)");
                        if (columns != null)
                        {
                            if (columns.Where(s => s.name == "createdBy").Count() == 0)
                            {
                                conn.Execute(@"alter TABLE Purchase_header ADD createdBy INTEGER;");
                                conn.Execute(@"alter TABLE Purchase_header ADD createdOn DATETIME;");
                                conn.Execute(@"alter TABLE PO_header ADD createdBy INTEGER;");
                                conn.Execute(@"alter TABLE PO_header ADD createdOn DATETIME;");
                                // Heads groups 4, 13 and 14 get BS_GROUP 'P', the same value given
                                // to the Brokerage group inserted above.
                                conn.Execute(@"update Heads_groups set BS_GROUP='P' where id in (4, 13, 14);");
                                conn.Execute(@"alter TABLE Users ADD SelectedTheme VARCHAR (50);");
                                // Only users that exist now get the theme. The column has no
                                // default, so later users stay NULL unless they are set.
                                conn.Execute(@"update Users set SelectedTheme='Office2019White';");
                                // Unlike the earlier parameters, 44 and 45 are marked '0' in
                                // AllowApplicationEdit.
                                conn.Execute(@"INSERT INTO SystemParameter ( SystemParameterID, Code, Name, Value,Description, AllowApplicationEdit,UsedInModule,SortOrder,modifiedBy ) VALUES ( 44,  'StockValuationType', 'Stock Valuation Type','1', 'Select Closing stock amount valuation process', '0', '-1',-1,1 ); ");
                                conn.Execute(@"INSERT INTO SystemParameter ( SystemParameterID, Code, Name, Value,Description, AllowApplicationEdit,UsedInModule,SortOrder,modifiedBy ) VALUES ( 45,  'ExpireDateFormat', 'Expire Date Format','MM/yyyy', 'Display Expire date format', '0', '-1',-1,1 ); ");
                                conn.Execute(@"update Reports_Info set report_type=9 where ID=35;");
                                conn.Execute(@"update Reports_Info set report_type=10 where ID=43;");
                            }
                        }


                        // The fifth group is gated on FieldList 53. All eleven inserts run in one
                        // command text, one after another. Fields on Purchase_invoice use
                        // FieldTypeID 1 and fields on Sales_invoice use 2.
                        if (conn.Query<long>(@"select count(*) from FieldList where FieldID=53").FirstOrDefault() == 0)
                        {
                            conn.Execute(@"INSERT INTO FieldList (FieldID, FieldTypeID, FieldName, SourceTable, DisplayFieldName, createdBy, createdOn, modifiedBy, modifiedOn, IsActive, Description, FieldDataType, is_deleted) VALUES (53, 1, 'vat_per', 'Purchase_invoice', 'CGST %', 1, '2019-10-06 17:20:41', 1, '2019-10-06 17:20:41', 1, NULL, 'N', 0);
                                        INSERT INTO FieldList (FieldID, FieldTypeID, FieldName, SourceTable, DisplayFieldName, createdBy, createdOn, modifiedBy, modifiedOn, IsActive, Description, FieldDataType, is_deleted) VALUES (54, 1, 'sec_tax_per', 'Purchase_invoice', 'SGST %', 1, '2019-10-06 17:20:41', 1, '2019-10-06 17:20:41', 1, NULL, 'N', 0);
                                        INSERT INTO FieldList (FieldID, FieldTypeID, FieldName, SourceTable, DisplayFieldName, createdBy, createdOn, modifiedBy, modifiedOn, IsActive, Description, FieldDataType, is_deleted) VALUES (55, 1, 'inter_tax_per', 'Purchase_invoice', 'IGST %', 1, '2019-10-06 17:20:41', 1, '2019-10-06 17:20:41', 1, NULL, 'N', 0);
                                        INSERT INTO FieldList (FieldID, FieldTypeID, FieldName, SourceTable, DisplayFieldName, createdBy, createdOn, modifiedBy, modifiedOn, IsActive, Description, FieldDataType, is_deleted) VALUES (56, 1, 'additional_tax_per', 'Purchase_invoice', 'Additional Tax/Cess %', 1, '2019-10-06 17:20:41', 1, '2019-10-06 17:20:41', 1, NULL, 'N', 0);
                                        INSERT INTO FieldList (FieldID, FieldTypeID, FieldName, SourceTable, DisplayFieldName, createdBy, createdOn, modifiedBy, modifiedOn, IsActive, Description, FieldDataType, is_deleted) VALUES (57, 1, 'additional_tax_amt', 'Purchase_invoice', 'Additional Tax/Cess Amount', 1, '2019-10-06 17:20:41', 1, '2019-10-06 17:20:41', 1, NULL, 'N', 0);
                                        INSERT INTO FieldList (FieldID, FieldTypeID, FieldName, SourceTable, DisplayFieldName, createdBy, createdOn, modifiedBy, modifiedOn, IsActive, Description, FieldDataType, is_deleted) VALUES (58, 1, 'additional_tax_qty_rate', 'Purchase_invoice', 'Tax/Qty Rate', 1, '2019-10-06 17:20:41', 1, '2019-10-06 17:20:41', 1, NULL, 'N', 0);
                                        INSERT INTO FieldList (FieldID, FieldTypeID, FieldName, SourceTable, DisplayFieldName, createdBy, createdOn, modifiedBy, modifiedOn, IsActive, Description, FieldDataType, is_deleted) VALUES (59, 1, 'additional_tax_qty_amt', 'Purchase_invoice', 'Tax/Qty in Amount', 1, '2019-10-06 17:20:41', 1, '2019-10-06 17:20:41', 1, NULL, 'N', 0);
                                        INSERT INTO FieldList (FieldID, FieldTypeID, FieldName, SourceTable, DisplayFieldName, createdBy, createdOn, modifiedBy, modifiedOn, IsActive, Description, FieldDataType, is_deleted) VALUES (60, 2, 'additional_tax_per', 'Sales_invoice', 'Additional Tax/Cess %', 1, '2019-10-06 17:20:41', 1, '2019-10-06 17:20:41', 1, NULL, 'N', 0);
                                        INSERT INTO FieldList (FieldID, FieldTypeID, FieldName, SourceTable, DisplayFieldName, createdBy, createdOn, modifiedBy, modifiedOn, IsActive, Description, FieldDataType, is_deleted) VALUES (61, 2, 'additional_tax_amt', 'Sales_invoice', 'Additional Tax/Cess Amount', 1, '2019-10-06 17:20:41', 1, '2019-10-06 17:20:41', 1, NULL, 'N', 0);
                                        INSERT INTO FieldList (FieldID, FieldTypeID, FieldName, SourceTable, DisplayFieldName, createdBy, createdOn, modifiedBy, modifiedOn, IsActive, Description, FieldDataType, is_deleted) VALUES (62, 2, 'additional_tax_qty_rate', 'Sales_invoice', 'Tax/Qty Rate', 1, '2019-10-06 17:20:41', 1, '2019-10-06 17:20:41', 1, NULL, 'N', 0);
                                        INSERT INTO FieldList (FieldID, FieldTypeID, FieldName, SourceTable, DisplayFieldName, createdBy, createdOn, modifiedBy, modifiedOn, IsActive, Description, FieldDataType, is_deleted) VALUES (63, 2, 'additional_tax_qty_amt', 'Sales_invoice', 'Tax/Qty in Amount', 1, '2019-10-06 17:20:41', 1, '2019-10-06 17:20:41', 1, NULL, 'N', 0);");
                            // Fields 10, 11 and 12 are removed from template 1. Their sequence
                            // positions 12 to 14 are then taken by fields 53, 54 and 55, each
                            // inserted with a matching display name.
                            conn.Execute(@"delete from FileTemplateDetails where FileTemplateID=1 and FieldID in (10,11,12);");
                            conn.Execute(@"INSERT INTO FileTemplateDetails(FileTemplateID, FieldID, Seq, IsMandatory, IsActive, ColumnDisplayName, createdBy, createdOn, modifiedBy, modifiedOn) VALUES (1, 53, 12, 0, 1, 'CGST %', 1, '2019-10-06 17:20:41', 1, '2019-10-06 17:20:41');
                                         INSERT INTO FileTemplateDetails(FileTemplateID, FieldID, Seq, IsMandatory, IsActive, ColumnDisplayName, createdBy, createdOn, modifiedBy, modifiedOn) VALUES(1, 54, 13, 0, 1, 'SGST %', 1, '2019-10-06 17:20:41', 1, '2019-10-06 17:20:41');
                                         INSERT INTO FileTemplateDetails(FileTemplateID, FieldID, Seq, IsMandatory, IsActive, ColumnDisplayName, createdBy, createdOn, modifiedBy, modifiedOn) VALUES(1, 55, 14, 0, 1, 'IGST %', 1, '2019-10-06 17:20:41', 1, '2019-10-06 17:20:41');");
                            conn.Execute(@"INSERT INTO Label_Info (Screen_Name, Lable_Name, Label_Value, Edited_Value, Description, modifiedBy, modifiedOn) VALUES ('Less Others Label', 'Less_Others', 'Less Others', 'Less Others', 'Less Others used in Sales screen for giving discount', 1, '2019-10-05 14:18:04');");
                            // The concatenation yields "layout_type==8", which SQLite accepts as
                            // equality. Every saved layout of type 8 is deleted.
                            conn.Execute(@"delete from Layout_Info where layout_type==" + 8 + ";");

                        }

                        // The sixth gate adds only parameter 46, also marked '0' for application
                        // editing.
                        if (conn.Query<long>(@"select count(*) from SystemParameter where SystemParameterID=46").FirstOrDefault() == 0)
                        {
                            conn.Execute(@"INSERT INTO SystemParameter ( SystemParameterID, Code, Name, Value,Description, AllowApplicationEdit,UsedInModule,SortOrder,modifiedBy ) VALUES ( 46,  'EnableSmartClient', 'Enable Smart Client','0', 'Enable Smart Client', '0', '-1',-1,1 ); ");
                        }

                        // The version stamp runs on every call, whichever groups were skipped.
                        // With no WHERE clause it sets every company row, and Dapper binds @ver
                        // from the anonymous object's property.
                        conn.Execute(@"update company  set application_vershion = @ver", new { ver });
                        // The commit is reached only when every statement above succeeded.
                        // Failures in single neighbour files do not stop it, because the scan
                        // swallows them.
                        trans.Commit();
                    }
                    catch (Exception ex)
                    {
                        // The exception is logged and rethrown, so the caller sees the failure.
                        // The backup taken before the transaction stays; the vacuum below is
                        // skipped.
                        _logger.Error(ex);
                        trans.Rollback();
                        throw;
                    }
                }
            }
            // VACUUM cannot run inside a transaction. It runs once the connection is disposed,
            // after the upgrade committed.
            DbInstnace.VACUUMdb();
        }
    }
    }
