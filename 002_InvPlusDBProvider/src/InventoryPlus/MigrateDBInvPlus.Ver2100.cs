/*
 * Upgrades a SQLite database schema in place, as one version step of a partial migration class.
 * updateToVer2100 asks for a backup, then opens one connection and one transaction. Inside it runs
 * three groups of changes, each guarded by whether a single marker column already exists, plus a
 * Sync_Module insert with its own guard. The third group rebuilds Purchase_invoice and PO_invoice
 * by copying columns that the first two groups add, so the groups must keep this order. Every
 * successful call then writes the version to company, commits, and compacts the file with VACUUM.
 * Any error rolls the whole transaction back and is rethrown.
 */
using Common;
using Dapper;
using System;
using System.Data.SQLite;
using System.Linq;

namespace InventoryPlus {
    public partial class MigrateDBInvPlus {




        public void updateToVer2100(string ver) {

            // The backup is requested before the connection opens and outside the transaction, so
            // it comes before any schema change in this method. If this call throws, nothing below
            // runs and the database is not opened.
            takeBackupOfDataFile(ver.Replace(".", "-"));

            // Every statement of the upgrade goes through this one connection. That is what lets a
            // single transaction cover all of them, since a statement on a second connection would
            // not be part of it.
            using (var connection = new SQLiteConnection(DbInstnace.ConnectionString)) {
                // BeginTransaction on the next line needs an open connection, so Open must come
                // first.
                connection.Open();
                // SQLite transactions belong to the connection, so the Dapper calls below run
                // inside this transaction even though none of them passes the transaction object.
                // SQLite also treats CREATE, DROP and ALTER TABLE as transactional. A rollback
                // therefore undoes the table rebuilds and added columns along with the inserted
                // and updated rows.
                using (var transaction = connection.BeginTransaction()) {
                    try {
                        var columns = connection.Query("PRAGMA table_info(Sales_invoice)");

                        // This group runs only when a column list came back and the marker check
                        // on the next line finds no match.
                        if (columns != null) {
                            // compound_additional_tax on Sales_invoice is the only marker for this
                            // group, and the other six changes are not checked one by one. If the
                            // marker is missing but one of those columns already exists on its own
                            // table, that ALTER fails with a duplicate-column error and the whole
                            // upgrade rolls back. The match is an exact, case-sensitive comparison
                            // of C# strings. A column named with different letter case would not
                            // count as present, even though SQLite treats column names
                            // case-insensitively.
                            if (columns.Where(s => s.name == "compound_additional_tax").Count() == 0) {
                                // ALTER TABLE ADD with no DEFAULT leaves the new column NULL on
                                // every existing row. BOOLEAN is not a separate SQLite storage
                                // type; the column gets numeric affinity, and the application's
                                // own values decide what true and false look like.
                                connection.Execute(@"alter TABLE Sales_invoice ADD compound_additional_tax BOOLEAN; ");
                                // Estimation_details gains the same column here. Its Branch_Id and
                                // splFld1/splFld2 columns are added later, at the end of the third
                                // group.
                                connection.Execute(@"alter TABLE Estimation_details ADD compound_additional_tax BOOLEAN; ");

                                // Purchase_invoice gains compound_additional_tax in this group.
                                // The Purchase_invoice rebuild in the third group selects that
                                // column by name from the copied rows, and its SELECT fails when
                                // the column does not exist.
                                connection.Execute(@"alter TABLE Purchase_invoice ADD compound_additional_tax BOOLEAN; ");
                                // The PO_invoice rebuild in the third group has the same
                                // dependency: it copies compound_additional_tax by name, so the
                                // column has to be present on PO_invoice before that rebuild runs.
                                connection.Execute(@"alter TABLE PO_invoice ADD compound_additional_tax BOOLEAN; ");

                                // Heads gets two columns in separate ALTERs, an INTEGER
                                // brokerage_Id here and a NUMERIC brokerage_amt on the next line.
                                // Both are NULL on existing rows. SQLite's ALTER TABLE ADD takes
                                // one column per statement, which is why each column has its own
                                // Execute.
                                connection.Execute(@"alter TABLE Heads ADD brokerage_Id   INTEGER; ");
                                connection.Execute(@"alter TABLE Heads ADD brokerage_amt  NUMERIC; ");
                                // VARCHAR (500) gives the column text affinity. SQLite does not
                                // enforce the 500 length, so a longer note is stored in full
                                // unless the application limits it.
                                connection.Execute(@"alter TABLE Items ADD note  VARCHAR (500); ");
                                // Registers SystemParameter row 50, code ProductNoteTemplate, with
                                // an empty Value. AllowApplicationEdit is '0', UsedInModule '2',
                                // SortOrder -1, modifiedBy 1 and Branch_Id 1. The insert sits
                                // inside the guarded group, so it runs once with the columns
                                // above. On a later call the marker column exists and this row is
                                // not inserted again.
                                connection.Execute(@"INSERT INTO SystemParameter ( SystemParameterID, Code, Name, Value,Description, AllowApplicationEdit,UsedInModule,SortOrder,modifiedBy,Branch_Id ) VALUES ( 50,  'ProductNoteTemplate', 'Product Note Template','', 'Product Note', '0', '2',-1,1,1 ); ");


                            }
                        }

                        // The same variable now holds BOM_Details' columns.
                        columns = connection.Query("PRAGMA table_info(BOM_Details)");

                        // Second group, guarded by BOM_Details.uom. Its check is separate from the
                        // first group's, so on a given database either group, both or neither can
                        // fire.
                        if (columns != null) {
                            // This is the same exact-name check as above. If uom is absent but any
                            // other column in this group already exists, that ALTER fails and the
                            // whole upgrade rolls back.
                            if (columns.Where(s => s.name == "uom").Count() == 0) {
                                // uom has to be added before the update at the end of this group,
                                // which fills it from Items.
                                connection.Execute(@"alter TABLE BOM_Details ADD uom  INTEGER;");
                                // Default_Printer_Name belongs to Users, not BOM_Details, but it
                                // shares this group's marker. It is added only when
                                // BOM_Details.uom is missing.
                                connection.Execute(@"alter TABLE Users ADD Default_Printer_Name  VARCHAR (500);");
                                // Item_groups gets four columns across this and the next three
                                // lines: three BOOLEAN flags and a NUMERIC last_updated_price. All
                                // four read NULL on existing groups until something writes them.
                                connection.Execute(@"alter TABLE Item_groups ADD default_stock_qty_in_sale BOOLEAN; ");
                                connection.Execute(@"alter TABLE Item_groups ADD purchase_rate_in_split_sales BOOLEAN; ");
                                connection.Execute(@"alter TABLE Item_groups ADD enable_weight_in_stock_input BOOLEAN; ");
                                // last_updated_price has numeric affinity, so prices written later
                                // as numbers are stored as integers or reals rather than text.
                                connection.Execute(@"alter TABLE Item_groups ADD last_updated_price NUMERIC; ");

                                // Purchase_invoice.weight is another column the third group's
                                // Purchase_invoice rebuild copies by name. This group therefore
                                // has to run before that rebuild.
                                connection.Execute(@"alter TABLE Purchase_invoice ADD weight NUMERIC; ");
                                // Stock_register gets weight here. Its Branch_Id and
                                // Unique_Batch_ID columns are added at the end of the third group.
                                connection.Execute(@"alter TABLE Stock_register ADD weight NUMERIC; ");
                                // Backfills the new uom on every BOM_Details row from the unit of
                                // the item the row points to. The unqualified Id in the subquery
                                // resolves to items.Id, so a row with Item_Id 7, where item 7 has
                                // unit 3, gets uom 3. max() reduces several matching items to the
                                // largest unit. A row whose Item_Id matches no item gets NULL. The
                                // backfill runs once, in the same group that adds the column.
                                connection.Execute(@"update bom_details as bd set uom=(select  max(unit) from items itm where Id=bd.Item_Id); ");
                            }
                        }

                        // This check is not tied to any marker column and runs on every call.
                        // COUNT(*) always returns exactly one row, so FirstOrDefault yields the
                        // count, and 0 means module 26 is absent. Only 26 is checked: when 26
                        // already exists, 27 is skipped too, even if 27 is missing.
                        if (connection.Query<long>("select count(*) from Sync_Module where Id=26").FirstOrDefault() == 0) {

                            // Module 26 is inserted with Is_Enabled 1.
                            connection.Execute(@"INSERT INTO Sync_Module (Id, Is_Enabled) VALUES (26, 1); ");
                            // Module 27 is inserted under the same condition as 26 and also
                            // enabled.
                            connection.Execute(@"INSERT INTO Sync_Module (Id, Is_Enabled) VALUES (27, 1); ");

                        }

                        // Third group, guarded by Sales_header.CurrencyConvertionRate. It reuses
                        // the columns variable, which now holds Sales_header's columns. It must
                        // follow the first two groups because its Purchase_invoice and PO_invoice
                        // rebuilds copy weight and compound_additional_tax, which those groups
                        // add.
                        columns = connection.Query("PRAGMA table_info(Sales_header)");
                        // As with the earlier groups, only a returned column list that lacks the
                        // marker lets the rebuilds below run.
                        if (columns != null) {
                            // A missing marker fires the whole group: the setting insert, four
                            // table rebuilds and ten added columns. If the marker is missing but
                            // one of the later columns already exists, such as
                            // Stock_register.Branch_Id, the final ALTER statement fails.
                            // Everything, including the rebuilds, then rolls back.
                            if (columns.Where(s => s.name == "CurrencyConvertionRate").Count() == 0) {
                                // The new rate column is NULL on every existing Sales_header row
                                // until the application writes one.
                                connection.Execute(@"alter TABLE Sales_header ADD CurrencyConvertionRate NUMERIC; ");
                                // Registers SystemParameter row 51, code WOSalesImportNoteFormat.
                                // Its default Value is four names joined by '|', and
                                // AllowApplicationEdit is '1', unlike the '0' given to row 50.
                                // Like row 50, it is inserted only while the marker column is
                                // missing.
                                connection.Execute(@"INSERT INTO SystemParameter ( SystemParameterID, Code, Name, Value,Description, AllowApplicationEdit,UsedInModule,SortOrder,modifiedBy,Branch_Id ) VALUES ( 51,  'WOSalesImportNoteFormat', 'WO Sales Import Note Format','name|batchno|rate|qty', 'Work Order Source tab Sales Import Note Format', '1', '2',-1,1,1 ); ");



                                // Each rebuild below creates sqlitestudio_temp_table by name, and
                                // CREATE TABLE ... AS fails if a table with that name already
                                // exists. This clears any leftover first. The surrounding try with
                                // an empty catch ignores any error from the DROP, so a problem
                                // here does not stop the group.
                                try {
                                    // IF EXISTS already turns a missing table into a no-op, so the
                                    // catch is reached only by other errors.
                                    connection.Execute(@"DROP TABLE IF EXISTS sqlitestudio_temp_table;");
                                } catch {

                                }
                                // Rebuilds Purchase_invoice. The old rows go into
                                // sqlitestudio_temp_table, the table is dropped and recreated, and
                                // the listed columns are copied back by name. The old column order
                                // does not matter, but every listed column must exist in the old
                                // table. Any old column not listed is lost when the temp table is
                                // dropped. The drop also removes the old indexes, so three are
                                // created again at the end. UNIQUE (Id, Branch_Id) rejects
                                // duplicate pairs, failing the copy; rows with a NULL in either
                                // column never conflict.
                                connection.Execute(@"PRAGMA foreign_keys = 0;

                                        CREATE TABLE sqlitestudio_temp_table AS SELECT *  FROM Purchase_invoice;

                                        DROP TABLE Purchase_invoice;

                                        CREATE TABLE Purchase_invoice (
                                            Id                      INTEGER,
                                            Branch_Id               INTEGER,
                                            Head_Id                 INTEGER,
                                            Item_Id                 INTEGER,
                                            bill_no                 NVARCHAR (50) COLLATE NOCASE,
                                            bill_dt                 DATETIME      COLLATE NOCASE,
                                            Loc_Id                  INTEGER,
                                            mrp                     NUMERIC,
                                            lc                      NUMERIC,
                                            selling_rate            NUMERIC,
                                            rate                    NUMERIC,
                                            qty                     NUMERIC,
                                            qty_free                NUMERIC,
                                            type                    NVARCHAR (1)  COLLATE NOCASE,
                                            batch_no                NVARCHAR (30) COLLATE NOCASE,
                                            batch_dt                DATETIME      COLLATE NOCASE,
                                            expire_dt               DATETIME,
                                            Unique_Batch_ID         VARCHAR (100),
                                            vat_amt                 NUMERIC,
                                            vat_per                 NUMERIC,
                                            uom                     INTEGER,
                                            nil_stock               INTEGER,
                                            fld1                    VARCHAR (30),
                                            fld2                    VARCHAR (30),
                                            fld3                    VARCHAR (30),
                                            fld4                    VARCHAR (30),
                                            fld5                    VARCHAR (30),
                                            sec_tax_per             NUMERIC,
                                            sec_tax_amt             NUMERIC,
                                            compound_tax            BOOLEAN,
                                            inter_tax_per           NUMERIC,
                                            inter_tax_amt           NUMERIC,
                                            inter_compound_tax      BOOLEAN,
                                            discount                NUMERIC,
                                            additional_tax_per      NUMERIC,
                                            additional_tax_amt      NUMERIC,
                                            additional_tax_qty_rate NUMERIC,
                                            additional_tax_qty_amt  NUMERIC,
                                            amount                  NUMERIC,
                                            modifiedOn              DATETIME,
                                            tax_included            BOOLEAN,
                                            PO_Invoice_Id           INTEGER,
                                            compound_additional_tax BOOLEAN,
                                            weight                  NUMERIC,
                                            UNIQUE (
                                                Id,
                                                Branch_Id
                                            )
                                        );

                                        INSERT INTO Purchase_invoice (
                                                                         Id,
                                                                         Branch_Id,
                                                                         Head_Id,
                                                                         Item_Id,
                                                                         bill_no,
                                                                         bill_dt,
                                                                         Loc_Id,
                                                                         mrp,
                                                                         lc,
                                                                         selling_rate,
                                                                         rate,
                                                                         qty,
                                                                         qty_free,
                                                                         type,
                                                                         batch_no,
                                                                         batch_dt,
                                                                         expire_dt,
                                                                         Unique_Batch_ID,
                                                                         vat_amt,
                                                                         vat_per,
                                                                         uom,
                                                                         nil_stock,
                                                                         fld1,
                                                                         fld2,
                                                                         fld3,
                                                                         fld4,
                                                                         fld5,
                                                                         sec_tax_per,
                                                                         sec_tax_amt,
                                                                         compound_tax,
                                                                         inter_tax_per,
                                                                         inter_tax_amt,
                                                                         inter_compound_tax,
                                                                         discount,
                                                                         additional_tax_per,
                                                                         additional_tax_amt,
                                                                         additional_tax_qty_rate,
                                                                         additional_tax_qty_amt,
                                                                         amount,
                                                                         modifiedOn,
                                                                         tax_included,
                                                                         PO_Invoice_Id,
                                                                         compound_additional_tax,
                                                                         weight
                                                                     )
                                                                     SELECT Id,
                                                                            Branch_Id,
                                                                            Head_Id,
                                                                            Item_Id,
                                                                            bill_no,
                                                                            bill_dt,
                                                                            Loc_Id,
                                                                            mrp,
                                                                            lc,
                                                                            selling_rate,
                                                                            rate,
                                                                            qty,
                                                                            qty_free,
                                                                            type,
                                                                            batch_no,
                                                                            batch_dt,
                                                                            expire_dt,
                                                                            Unique_Batch_ID,
                                                                            vat_amt,
                                                                            vat_per,
                                                                            uom,
                                                                            nil_stock,
                                                                            fld1,
                                                                            fld2,
                                                                            fld3,
                                                                            fld4,
                                                                            fld5,
                                                                            sec_tax_per,
                                                                            sec_tax_amt,
                                                                            compound_tax,
                                                                            inter_tax_per,
                                                                            inter_tax_amt,
                                                                            inter_compound_tax,
                                                                            discount,
                                                                            additional_tax_per,
                                                                            additional_tax_amt,
                                                                            additional_tax_qty_rate,
                                                                            additional_tax_qty_amt,
                                                                            amount,
                                                                            modifiedOn,
                                                                            tax_included,
                                                                            PO_Invoice_Id,
                                                                            compound_additional_tax,
                                                                            weight
                                                                       FROM sqlitestudio_temp_table;

                                DROP TABLE sqlitestudio_temp_table;

                                CREATE INDEX Purchase_invoice_IX_Branch ON Purchase_invoice (
                                    Branch_Id
                                );

                                CREATE INDEX Purchase_invoice_IX_Purchase_invoice_Batch ON Purchase_invoice (
                                    Unique_Batch_ID,
                                    Item_Id,
                                    Loc_Id,
                                    Branch_Id
                                );

                                CREATE INDEX purchase_invoice_batchSearch ON Purchase_invoice (
                                    Branch_Id,
                                    batch_no,
                                    batch_dt
                                );");

                                // PO_invoice is rebuilt the same way, reusing the temp table name
                                // that the previous statement dropped at its end. UNIQUE (Id,
                                // Branch_Id) rejects duplicate pairs in the old rows. bill_no is
                                // declared INTEGER, so its integer affinity turns numeric-looking
                                // text such as '105' into the integer 105 during the copy. Other
                                // text is kept as text. Only the Branch_Id index is created again
                                // afterwards.
                                connection.Execute(@"CREATE TABLE sqlitestudio_temp_table AS SELECT *   FROM PO_invoice;

                                DROP TABLE PO_invoice;

                                CREATE TABLE PO_invoice (
                                    Id                      INTEGER,
                                    Branch_Id               INTEGER,
                                    Head_Id                 INTEGER,
                                    Item_Id                 INTEGER,
                                    bill_no                 INTEGER,
                                    bill_dt                 DATETIME,
                                    Loc_Id                  INTEGER,
                                    mrp                     NUMERIC,
                                    lc                      NUMERIC,
                                    qty                     NUMERIC,
                                    qty_free                NUMERIC,
                                    rate                    NUMERIC,
                                    discount                NUMERIC,
                                    uom                     INTEGER,
                                    vat_amt                 NUMERIC,
                                    vat_per                 NUMERIC,
                                    sec_tax_per             NUMERIC,
                                    sec_tax_amt             NUMERIC,
                                    compound_tax            BOOLEAN,
                                    inter_tax_per           NUMERIC,
                                    inter_tax_amt           NUMERIC,
                                    inter_compound_tax      BOOLEAN,
                                    additional_tax_per      NUMERIC,
                                    additional_tax_amt      NUMERIC,
                                    additional_tax_qty_rate NUMERIC,
                                    additional_tax_qty_amt  NUMERIC,
                                    amount                  NUMERIC,
                                    tax_included            BOOLEAN,
                                    fld1                    VARCHAR (30),
                                    fld2                    VARCHAR (30),
                                    fld3                    VARCHAR (30),
                                    fld4                    VARCHAR (30),
                                    fld5                    VARCHAR (30),
                                    modifiedOn              DATETIME,
                                    Purchase_Invoice_Id     INTEGER,
                                    compound_additional_tax BOOLEAN,
                                    UNIQUE (
                                        Id,
                                        Branch_Id
                                    )
                                );

                                INSERT INTO PO_invoice (
                                                            Id,
                                                            Branch_Id,
                                                            Head_Id,
                                                            Item_Id,
                                                            bill_no,
                                                            bill_dt,
                                                            Loc_Id,
                                                            mrp,
                                                            lc,
                                                            qty,
                                                            qty_free,
                                                            rate,
                                                            discount,
                                                            uom,
                                                            vat_amt,
                                                            vat_per,
                                                            sec_tax_per,
                                                            sec_tax_amt,
                                                            compound_tax,
                                                            inter_tax_per,
                                                            inter_tax_amt,
                                                            inter_compound_tax,
                                                            additional_tax_per,
                                                            additional_tax_amt,
                                                            additional_tax_qty_rate,
                                                            additional_tax_qty_amt,
                                                            amount,
                                                            tax_included,
                                                            fld1,
                                                            fld2,
                                                            fld3,
                                                            fld4,
                                                            fld5,
                                                            modifiedOn,
                                                            Purchase_Invoice_Id,
                                                            compound_additional_tax
                                                        )
                                                        SELECT Id,
                                                                Branch_Id,
                                                                Head_Id,
                                                                Item_Id,
                                                                bill_no,
                                                                bill_dt,
                                                                Loc_Id,
                                                                mrp,
                                                                lc,
                                                                qty,
                                                                qty_free,
                                                                rate,
                                                                discount,
                                                                uom,
                                                                vat_amt,
                                                                vat_per,
                                                                sec_tax_per,
                                                                sec_tax_amt,
                                                                compound_tax,
                                                                inter_tax_per,
                                                                inter_tax_amt,
                                                                inter_compound_tax,
                                                                additional_tax_per,
                                                                additional_tax_amt,
                                                                additional_tax_qty_rate,
                                                                additional_tax_qty_amt,
                                                                amount,
                                                                tax_included,
                                                                fld1,
                                                                fld2,
                                                                fld3,
                                                                fld4,
                                                                fld5,
                                                                modifiedOn,
                                                                Purchase_Invoice_Id,
                                                                compound_additional_tax
                                                            FROM sqlitestudio_temp_table;

                                DROP TABLE sqlitestudio_temp_table;

                                CREATE INDEX PO_invoice_IX_Branch ON PO_invoice (
                                    Branch_Id
                                );");
                                // The defaults rebuild makes Branch_Id an INTEGER PRIMARY KEY,
                                // which in SQLite is an alias for the rowid. Duplicate Branch_Id
                                // values in the old rows make the copy back fail and roll back the
                                // upgrade. A NULL Branch_Id would be given a generated key
                                // instead. receiptno is NOT NULL, so an old row with a NULL
                                // receiptno also aborts the upgrade.
                                connection.Execute(@"CREATE TABLE sqlitestudio_temp_table AS SELECT * FROM defaults;

                                DROP TABLE defaults;

                                CREATE TABLE defaults (
                                    Branch_Id                         INTEGER       PRIMARY KEY,
                                    receiptno                         FLOAT         NOT NULL,
                                    paymentno                         FLOAT,
                                    adjno                             FLOAT,
                                    purchaseOrderNo                   INTEGER,
                                    stockvalue                        FLOAT,
                                    pandlamount                       NUMERIC,
                                    capitalob                         NUMERIC,
                                    netamontdecimalround              INTEGER,
                                    roundDecimaltoNearValue           BOOLEAN,
                                    roundamt_head                     INTEGER,
                                    expense_head                      INTEGER,
                                    addother_head                     INTEGER,
                                    cashaccount_head                  INTEGER,
                                    salesbill_no                      FLOAT,
                                    creditbill_no                     FLOAT,
                                    vraprint                          BIT,
                                    salesbillprint                    BIT,
                                    vraprintpreview                   BIT,
                                    billprintpreview                  BIT,
                                    stock_ob                          NUMERIC,
                                    stock_cb                          NUMERIC,
                                    show_stock_warning                BIT,
                                    barcode_enabled                   BIT,
                                    bill_printer_name                 VARCHAR (250),
                                    voucher_printer_name              VARCHAR (250),
                                    salesBill_Format                  INTEGER       DEFAULT (1),
                                    salesBill_Prefix                  VARCHAR (10),
                                    creditBill_Prefix                 VARCHAR (10),
                                    currency_decimal_size             INTEGER (1)   DEFAULT (2),
                                    brokerage_rate_type               INTEGER,
                                    brokerage_rate                    NUMERIC,
                                    brokerage_label                   VARCHAR (50),
                                    enable_item_name_edit_in_sales    BOOLEAN,
                                    enable_brokerage                  BOOLEAN,
                                    enable_coupon                     BOOLEAN,
                                    stockJournal_no                   INTEGER,
                                    physicalStock_no                  INTEGER,
                                    enable_stock_journal              BOOLEAN,
                                    enable_stock_verification         BOOLEAN,
                                    enable_locations                  BOOLEAN,
                                    enable_free_qty                   BOOLEAN,
                                    free_qty_include_in_stock         BOOLEAN,
                                    show_Item_profile_margin_in_Sales BOOLEAN,
                                    enable_MRP                        BOOLEAN,
                                    free_as_discount                  BOOLEAN,
                                    sales_Head_Id                     INTEGER,
                                    SalesReturn_Head_Id               INTEGER,
                                    purchase_Head_Id                  INTEGER,
                                    purchaseReturn_Head_Id            INTEGER,
                                    allow_Nill_Stock                  BOOLEAN,
                                    enable_estimation                 BOOLEAN,
                                    Print_Copies                      INTEGER,
                                    delivery_charge_heade             INTEGER
                                );

                                INSERT INTO defaults (
                                                            Branch_Id,
                                                            receiptno,
                                                            paymentno,
                                                            adjno,
                                                            purchaseOrderNo,
                                                            stockvalue,
                                                            pandlamount,
                                                            capitalob,
                                                            netamontdecimalround,
                                                            roundDecimaltoNearValue,
                                                            roundamt_head,
                                                            expense_head,
                                                            addother_head,
                                                            cashaccount_head,
                                                            salesbill_no,
                                                            creditbill_no,
                                                            vraprint,
                                                            salesbillprint,
                                                            vraprintpreview,
                                                            billprintpreview,
                                                            stock_ob,
                                                            stock_cb,
                                                            show_stock_warning,
                                                            barcode_enabled,
                                                            bill_printer_name,
                                                            voucher_printer_name,
                                                            salesBill_Format,
                                                            salesBill_Prefix,
                                                            creditBill_Prefix,
                                                            currency_decimal_size,
                                                            brokerage_rate_type,
                                                            brokerage_rate,
                                                            brokerage_label,
                                                            enable_item_name_edit_in_sales,
                                                            enable_brokerage,
                                                            enable_coupon,
                                                            stockJournal_no,
                                                            physicalStock_no,
                                                            enable_stock_journal,
                                                            enable_stock_verification,
                                                            enable_locations,
                                                            enable_free_qty,
                                                            free_qty_include_in_stock,
                                                            show_Item_profile_margin_in_Sales,
                                                            enable_MRP,
                                                            free_as_discount,
                                                            sales_Head_Id,
                                                            SalesReturn_Head_Id,
                                                            purchase_Head_Id,
                                                            purchaseReturn_Head_Id,
                                                            allow_Nill_Stock,
                                                            enable_estimation,
                                                            Print_Copies,
                                                            delivery_charge_heade
                                                        )
                                                        SELECT Branch_Id,
                                                            receiptno,
                                                            paymentno,
                                                            adjno,
                                                            purchaseOrderNo,
                                                            stockvalue,
                                                            pandlamount,
                                                            capitalob,
                                                            netamontdecimalround,
                                                            roundDecimaltoNearValue,
                                                            roundamt_head,
                                                            expense_head,
                                                            addother_head,
                                                            cashaccount_head,
                                                            salesbill_no,
                                                            creditbill_no,
                                                            vraprint,
                                                            salesbillprint,
                                                            vraprintpreview,
                                                            billprintpreview,
                                                            stock_ob,
                                                            stock_cb,
                                                            show_stock_warning,
                                                            barcode_enabled,
                                                            bill_printer_name,
                                                            voucher_printer_name,
                                                            salesBill_Format,
                                                            salesBill_Prefix,
                                                            creditBill_Prefix,
                                                            currency_decimal_size,
                                                            brokerage_rate_type,
                                                            brokerage_rate,
                                                            brokerage_label,
                                                            enable_item_name_edit_in_sales,
                                                            enable_brokerage,
                                                            enable_coupon,
                                                            stockJournal_no,
                                                            physicalStock_no,
                                                            enable_stock_journal,
                                                            enable_stock_verification,
                                                            enable_locations,
                                                            enable_free_qty,
                                                            free_qty_include_in_stock,
                                                            show_Item_profile_margin_in_Sales,
                                                            enable_MRP,
                                                            free_as_discount,
                                                            sales_Head_Id,
                                                            SalesReturn_Head_Id,
                                                            purchase_Head_Id,
                                                            purchaseReturn_Head_Id,
                                                            allow_Nill_Stock,
                                                            enable_estimation,
                                                            Print_Copies,
                                                            delivery_charge_heade
                                                        FROM sqlitestudio_temp_table;

                                DROP TABLE sqlitestudio_temp_table;");
                                // Sales_Address is rebuilt with a composite PRIMARY KEY
                                // (Branch_Id, bill_no, bill_dt, type). Two old rows that share all
                                // four values abort the copy and the whole upgrade. Because this
                                // is not an INTEGER PRIMARY KEY, SQLite still lets those columns
                                // hold NULL, and NULLs do not collide. The five-column address
                                // index is created again at the end, since the old one went with
                                // the dropped table.
                                connection.Execute(@"CREATE TABLE sqlitestudio_temp_table AS SELECT *  FROM Sales_Address;

                                DROP TABLE Sales_Address;

                                CREATE TABLE Sales_Address (
                                    Branch_Id           INTEGER,
                                    bill_no             INTEGER,
                                    bill_dt             DATETIME,
                                    type                VARCHAR (1),
                                    Head_Id             INTEGER,
                                    Name                NVARCHAR (100),
                                    Address1            NVARCHAR (50),
                                    Address2            NVARCHAR (50),
                                    city                NVARCHAR (100),
                                    state               VARCHAR (100),
                                    country             VARCHAR (100),
                                    zipcode             VARCHAR (6),
                                    phone               VARCHAR (15),
                                    Email               VARCHAR (30),
                                    dob                 DATETIME,
                                    interstate_party    BOOLEAN,
                                    fld1                VARCHAR (100),
                                    fld2                VARCHAR (100),
                                    fld3                VARCHAR (100),
                                    fld4                VARCHAR (100),
                                    fld5                VARCHAR (100),
                                    ship_to_name        VARCHAR (100),
                                    ship_to_address1    VARCHAR (80),
                                    ship_to_address2    VARCHAR (80),
                                    ship_to_city        VARCHAR (100),
                                    ship_to_state       VARCHAR (100),
                                    ship_to_country     VARCHAR (80),
                                    ship_to_zipcode     VARCHAR (6),
                                    ship_to_phone       VARCHAR (12),
                                    GSTin_no            VARCHAR (15),
                                    shipto_address_same BOOLEAN,
                                    PRIMARY KEY (
                                        Branch_Id,
                                        bill_no,
                                        bill_dt,
                                        type
                                    )
                                );

                                INSERT INTO Sales_Address (
                                                              Branch_Id,
                                                              bill_no,
                                                              bill_dt,
                                                              type,
                                                              Head_Id,
                                                              Name,
                                                              Address1,
                                                              Address2,
                                                              city,
                                                              state,
                                                              country,
                                                              zipcode,
                                                              phone,
                                                              Email,
                                                              dob,
                                                              interstate_party,
                                                              fld1,
                                                              fld2,
                                                              fld3,
                                                              fld4,
                                                              fld5,
                                                              ship_to_name,
                                                              ship_to_address1,
                                                              ship_to_address2,
                                                              ship_to_city,
                                                              ship_to_state,
                                                              ship_to_country,
                                                              ship_to_zipcode,
                                                              ship_to_phone,
                                                              GSTin_no,
                                                              shipto_address_same
                                                          )
                                                          SELECT Branch_Id,
                                                                 bill_no,
                                                                 bill_dt,
                                                                 type,
                                                                 Head_Id,
                                                                 Name,
                                                                 Address1,
                                                                 Address2,
                                                                 city,
                                                                 state,
                                                                 country,
                                                                 zipcode,
                                                                 phone,
                                                                 Email,
                                                                 dob,
                                                                 interstate_party,
                                                                 fld1,
                                                                 fld2,
                                                                 fld3,
                                                                 fld4,
                                                                 fld5,
                                                                 ship_to_name,
                                                                 ship_to_address1,
                                                                 ship_to_address2,
                                                                 ship_to_city,
                                                                 ship_to_state,
                                                                 ship_to_country,
                                                                 ship_to_zipcode,
                                                                 ship_to_phone,
                                                                 GSTin_no,
                                                                 shipto_address_same
                                                            FROM sqlitestudio_temp_table;

                                DROP TABLE sqlitestudio_temp_table;

                                CREATE INDEX Sales_Address_address_id ON Sales_Address (
                                    Branch_Id,
                                    Head_Id,
                                    type,
                                    bill_no,
                                    bill_dt
                                );");
                                connection.Execute(@"CREATE TABLE sqlitestudio_temp_table AS SELECT *   FROM Estimation_address;

                                DROP TABLE Estimation_address;

                                CREATE TABLE Estimation_address (
                                    Branch_Id INTEGER        DEFAULT (1),
                                    bill_no   INTEGER,
                                    bill_dt   DATETIME,
                                    Head_Id   INTEGER,
                                    Name      NVARCHAR (100),
                                    Address1  NVARCHAR (50),
                                    Address2  NVARCHAR (50),
                                    city      NVARCHAR (100),
                                    state     VARCHAR (100),
                                    country   VARCHAR (100),
                                    zipcode   VARCHAR (6),
                                    phone     VARCHAR (15),
                                    Email     VARCHAR (30) 
                                );

                                INSERT INTO Estimation_address (
                                                                   Branch_Id,
                                                                   bill_no,
                                                                   bill_dt,
                                                                   Head_Id,
                                                                   Name,
                                                                   Address1,
                                                                   Address2,
                                                                   city,
                                                                   state,
                                                                   country,
                                                                   zipcode,
                                                                   phone,
                                                                   Email
                                                               )
                                                               SELECT 1,
                                                                      bill_no,
                                                                      bill_dt,
                                                                      Head_Id,
                                                                      Name,
                                                                      Address1,
                                                                      Address2,
                                                                      city,
                                                                      state,
                                                                      country,
                                                                      zipcode,
                                                                      phone,
                                                                      Email
                                                                 FROM sqlitestudio_temp_table;

                                DROP TABLE sqlitestudio_temp_table;

                                CREATE INDEX estimation_Estimation_address_id ON Estimation_address (
                                    Branch_Id,
                                    Head_Id,
                                    bill_no,
                                    bill_dt
                                );


                                PRAGMA foreign_keys = 1; ");
                                // The branch, batch, table and kitchen-status columns that the
                                // stock, estimation and restaurant queries read.
                                connection.Execute(@"alter TABLE Stock_register ADD Branch_Id INTEGER DEFAULT (1);
                                alter TABLE Stock_register ADD Unique_Batch_ID VARCHAR (100);
                                alter TABLE Estimation_header ADD Branch_Id INTEGER DEFAULT (1);
                                alter TABLE Estimation_header ADD Loc_Id INTEGER;
                                alter TABLE Estimation_details ADD Branch_Id INTEGER DEFAULT (1);
                                alter TABLE Estimation_details ADD splFld1 VARCHAR (100);
                                alter TABLE Estimation_details ADD splFld2 VARCHAR (100);
                                alter TABLE Brokerage ADD Branch_Id INTEGER DEFAULT (1);
                                alter TABLE Locations ADD splFld1 VARCHAR (100);
                                alter TABLE Locations ADD splFld2 VARCHAR (100);");
                            }
                        }
                        // Runs on every call, after whichever groups fired. It has no WHERE
                        // clause, so every row in company gets the dotted ver string, passed
                        // through Dapper's @ver parameter rather than spliced into the SQL.
                        // Because it runs inside the transaction, the stored version changes only
                        // if every statement above succeeded.
                        connection.Execute(@"update company  set application_vershion = @ver", new { ver });

                        // Commit is the last statement inside the try. If the commit itself
                        // throws, control still goes to the catch below, which attempts a rollback
                        // and rethrows.
                        transaction.Commit();


                    } catch (Exception er) {
                        // A failure is logged, rolled back and rethrown to the caller, and the
                        // version stays at its old value. The next start will then see the old
                        // version and run this step again.
                        _logger.Error(er);
                        // Rollback undoes every ALTER, rebuild, insert and update made through
                        // this connection since BeginTransaction, including the recreated tables
                        // and their indexes.
                        transaction.Rollback();
                        // A bare throw keeps the original exception and its stack trace, so the
                        // caller sees the actual SQLite error from the failing statement. Leaving
                        // by exception also skips the VACUUM below.
                        throw;
                    }
                }
            }

            // VACUUM cannot run inside an open transaction, so it is called only after the
            // connection above is disposed. It runs only when the upgrade committed.
            DbInstnace.VACUUMdb();
        }
    }
}
