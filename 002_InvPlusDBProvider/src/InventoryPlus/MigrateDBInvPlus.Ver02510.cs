using Business.Data;
using Dapper;
using NLog;
using System;
using System.Data;
using System.Data.SQLite;
using System.Linq;

namespace InventoryPlus
{
    public partial class MigrateDBInvPlus
    {
        /// <summary>
        /// The version string is used in two ways: with its dots turned into dashes for the backup
        /// call, and unchanged as the value written to company.application_vershion. For "2.5.10"
        /// the backup receives "2-5-10" and the company rows receive "2.5.10". Calling this again
        /// on a database that already has every marker column calls the backup again, skips every
        /// guarded block, rewrites the version and vacuums.
        /// </summary>
        public void updateToVer02510(string ver)
        {
            // The backup call runs before the connection opens and outside the try. If it throws,
            // the exception goes straight to the caller without reaching the logger or the
            // rollback, and no schema change has been made yet.
            takeBackupOfDataFile(ver.Replace(".", "-"));
            // The connection string comes from the shared DbInstnace. The using block disposes
            // this connection before the VACUUM call at the end of the method.
            using (SQLiteConnection cnn = new SQLiteConnection(DbInstnace.ConnectionString))
            {
                cnn.Open();
                // Every statement below runs on this connection, and a SQLite transaction belongs
                // to its connection. SQLite DDL such as CREATE TABLE and ALTER TABLE also takes
                // part in the transaction. So the changes of all blocks commit or roll back
                // together, and a failure in a late block also undoes earlier blocks from the same
                // run.
                using (SQLiteTransaction transaction = cnn.BeginTransaction())
                {
                try
                {
                    var columns = cnn.Query("PRAGMA table_info(Sales_header)");

                    // The marker test uses C# string equality, which is exact and case-sensitive.
                    // brokerage_Id itself is added only partway through this block. Because of the
                    // transaction, the block is either applied whole or, through rollback, not at
                    // all.
                    if (columns != null)
                        if (columns.Where(s => s.name == "brokerage_Id").Count() == 0)
                        {

                            // CREATE TABLE IF NOT EXISTS keeps any existing Brokerage table
                            // exactly as it is and raises no error. modifiedOn defaults to the
                            // local time from datetime('now', 'localtime') when an insert leaves
                            // it out.
                            cnn.Execute(@"create table if not exists Brokerage (
                                                            Id         INTEGER        PRIMARY KEY AUTOINCREMENT
                                                                                      NOT NULL,
                                                            name       NVARCHAR(100) COLLATE NOCASE,
                                                            phone      NVARCHAR(15)  COLLATE NOCASE,
                                                            Email      NVARCHAR(30)  COLLATE NOCASE,
                                                            Head_Id    INTEGER,
                                                            Type_Id    INTEGER,
                                                            value      NUMERIC,
                                                            modifiedBy INTEGER,
                                                            modifiedOn DATETIME       DEFAULT(datetime('now', 'localtime'))
                                                        ); " );
                            // The index covers name, Head_Id, Type_Id and value. IF NOT EXISTS
                            // lets this statement pass when an index of this name already exists,
                            // whatever its columns.
                            cnn.Execute(@"CREATE INDEX if not exists brokerage_coverindex ON Brokerage (
                                                                    name,
                                                                    Head_Id,
                                                                    Type_Id,
                                                                    value );");

                            // These three statements must run in this order. Every group id first
                            // moves up by 100001 so the new 'Primary' row can take 100001 without
                            // clashing. Subtracting 100000 then puts Primary at 1 and each old
                            // group at its old id plus 1. For example, old id 5 goes to 100006 and
                            // then to 6. Parents move up by 1 in the first statement, so each
                            // "under" still points at its parent's new id.
                            cnn.Execute(@"update Item_groups set under=under+1, id=id+100001;
                                                            INSERT INTO Item_groups(Id, group_name,
                                                                                        classification,
                                                                                        under,
                                                                                        sales_Head_Id,
                                                                                        SalesReturn_Head_Id,
                                                                                        purchase_Head_Id,
                                                                                        purchaseReturn_Head_Id,
                                                                                        stock_type )
                                                                                    VALUES(100001, 'Primary', 'primary group can not be modified', null, 3, 3, 2, 2, 1);
                                                            update Item_groups set id = id - 100000; " );
                            // Adding brokerage_Id here is what makes this block's marker test
                            // false on later runs. Existing sales headers hold NULL in both new
                            // columns.
                            cnn.Execute(@"alter TABLE Sales_header ADD brokerage_Id   INTEGER");
                            cnn.Execute(@"alter TABLE Sales_header ADD brokerage_amt  NUMERIC");

                            // Unit_of_measures has no primary key or unique constraint. Its index,
                            // created next, spans all four columns, so lookups on them can be
                            // answered from the index alone.
                            cnn.Execute(@"create table if not exists Unit_of_measures (
                                                                base_Unit INTEGER,
                                                                alt_Unit  INTEGER,
                                                                base_qty  NUMERIC,
                                                                alt_qty   NUMERIC
                                                            );" );

                            cnn.Execute(@"CREATE INDEX if not exists converindex_Unit_of_measures ON Unit_of_measures (
                                                                base_Unit,
                                                                alt_Unit,
                                                                base_qty,
                                                                alt_qty
                                                            );" );

                            // unit_type is rebuilt in one batch: the old table is renamed, the new
                            // one is created, the rows are copied and the old table is dropped.
                            // Each old type value goes into both name and symbol, and each copied
                            // row gets a fresh Id from AUTOINCREMENT. This must run before the
                            // Items update at the end of the block, which looks up these new Ids
                            // by name.
                            cnn.Execute(@"ALTER TABLE unit_type RENAME TO unit_type_temp;
                                                                CREATE TABLE unit_type(
                                                                    Id           INTEGER       PRIMARY KEY AUTOINCREMENT,
                                                                    name         NVARCHAR(50) NOT NULL  COLLATE NOCASE,
                                                                    symbol       NVARCHAR(10) NOT NULL  COLLATE NOCASE,
                                                                    decimal_part REAL
                                                                );
                                                                INSERT INTO unit_type(name, symbol, decimal_part)   SELECT type, type, decimal_part FROM unit_type_temp;
                                                                DROP TABLE unit_type_temp;
                                                                CREATE INDEX if not exists[converindex-unittype] ON unit_type (name,symbol,decimal_part); ");

                            // Sales_invoice gains qty_free and uom, and existing invoice lines
                            // hold NULL in both.
                            cnn.Execute(@"alter TABLE Sales_invoice ADD qty_free    INTEGER");
                            cnn.Execute(@"alter TABLE Sales_invoice ADD uom         INTEGER");
                            cnn.Execute(@"alter TABLE defaults ADD salesBill_Format      INTEGER       DEFAULT (1)");
                            cnn.Execute(@"alter TABLE defaults ADD salesBill_Prefix      VARCHAR (10)");
                            cnn.Execute(@"alter TABLE defaults ADD creditBill_Prefix     VARCHAR (10)");
                            // currency_decimal_size and the three brokerage settings have no
                            // DEFAULT clause, so existing defaults rows read NULL for them until
                            // something sets them.
                            cnn.Execute(@"alter TABLE defaults ADD currency_decimal_size INTEGER");
                            cnn.Execute(@"alter TABLE defaults ADD brokerage_rate_type   INTEGER");
                            cnn.Execute(@"alter TABLE defaults ADD brokerage_rate        NUMERIC");
                            cnn.Execute(@"alter TABLE defaults ADD brokerage_label       VARCHAR (50) ");
                            // Existing rows already read the column DEFAULT of 1; this update
                            // also stores it in them.
                            cnn.Execute(@"update defaults set salesBill_Format = 1 ");

                            // Backup_details, company and Items each gain one text column. SQLite
                            // does not enforce declared lengths such as VARCHAR (30), so longer
                            // values are still stored.
                            cnn.Execute(@"alter TABLE Backup_details ADD restoreToFileName VARCHAR (100)  ");
                            cnn.Execute(@"alter TABLE company ADD Sales_bill_Summary_Info VARCHAR (100)  ");
                            cnn.Execute(@"alter TABLE Items ADD packing       VARCHAR (30) ");
                            // Converts Items.Unit from a unit name to the new unit_type Id; Unit
                            // and unit name the same column because SQLite column names are
                            // case-insensitive. unit is not a column of unit_type, so inside the
                            // subquery it resolves to the outer Items row. The comparison takes
                            // the NOCASE collation of ut.name, so "KG" matches "kg". An item whose
                            // text matches no row gets NULL, and limit 1 keeps one Id when several
                            // rows match.
                            cnn.Execute(@"update Items  set Unit =(select id from unit_type ut where ut.name=unit limit 1 )");
                        }
                    // This block is keyed on Purchase_invoice.nil_stock and adds nil_stock and
                    // uom. The ItemId index it creates is later dropped and recreated with Loc_Id
                    // in the group_Id block.
                    columns = cnn.Query("PRAGMA table_info(Purchase_invoice)");
                    if (columns != null)
                        if (columns.Where(s => s.name == "nil_stock").Count() == 0)
                        {

                            cnn.Execute(@"alter TABLE Purchase_invoice ADD nil_stock INTEGER");
                            cnn.Execute(@"alter TABLE Purchase_invoice ADD uom         INTEGER");
                            cnn.Execute(@"CREATE INDEX if not exists  Purchase_invoice_IX_Purchase_invoice_ItemId ON Purchase_invoice (
                                                                    Head_Id,
                                                                    Item_Id,
                                                                    bill_no,
                                                                    bill_dt,
                                                                    mrp,
                                                                    qty,
                                                                    rate,
                                                                    type,
                                                                    batch_no,
                                                                    batch_dt,
                                                                    uom,
                                                                    nil_stock );");

                            // This check is nested inside the nil_stock block. Items gains
                            // uom_selling_rate and uom_mrp only in a run where that block also
                            // runs; on a database that already has nil_stock, this check is never
                            // reached.
                            columns = cnn.Query("PRAGMA table_info(Items)");
                            if (columns != null)
                                if (columns.Where(s => s.name == "uom_selling_rate").Count() == 0)
                                {
                                    cnn.Execute(@"alter TABLE Items ADD uom_selling_rate NUMERIC");
                                    cnn.Execute(@"alter TABLE Items ADD uom_mrp NUMERIC");

                                }
                        }


                    // This block adds only the code column, which is also its marker.
                    columns = cnn.Query("PRAGMA table_info(Items)");
                    if (columns != null)
                        if (columns.Where(s => s.name == "code").Count() == 0)
                        {

                            // Items.code must exist before the group_Id block runs, because the
                            // CoverIndex-Items index rebuilt there lists code.
                            cnn.Execute(@"alter TABLE Items ADD code  VARCHAR (30)");
                        }

                    columns = cnn.Query("PRAGMA table_info(Heads)");
                    if (columns != null)
                        if (columns.Where(s => s.name == "cust_code").Count() == 0)
                        {

                            // cust_code is both this block's marker and its only change, and
                            // existing Heads rows hold NULL in it.
                            cnn.Execute(@"alter TABLE Heads ADD cust_code   VARCHAR (30)");
                        }

                    columns = cnn.Query("PRAGMA table_info(company)");
                    if (columns != null)
                        if (columns.Where(s => s.name == "Currency_Symbol").Count() == 0)
                        {

                            // The company currency settings are added here, with Currency_Symbol
                            // as the marker. SQLite does not enforce declared sizes such as
                            // VARCHAR (2) or INTEGER (1).
                            cnn.Execute(@"alter TABLE company ADD Currency_Symbol  VARCHAR (2)");
                            cnn.Execute(@"alter TABLE company ADD Currency_Formal_Name                   VARCHAR (50)");
                            cnn.Execute(@"alter TABLE company ADD Currency_Suffix_Symbol_To_Amount       BOOLEAN");
                            cnn.Execute(@"alter TABLE company ADD Currency_SpaceBetween_Symbol           BOOLEAN");
                            cnn.Execute(@"alter TABLE company ADD Currency_ShowAmountInMillion           BOOLEAN");
                            cnn.Execute(@"alter TABLE company ADD Currency_No_Of_DecimalPlace            INTEGER (1)");
                            cnn.Execute(@"alter TABLE company ADD Currency_Rep_Word_After_Decimal        VARCHAR (50)");
                            cnn.Execute(@"alter TABLE company ADD Currency_No_Of_DecimalPlace_AmountWord INTEGER (1)");

                            // The region comes from LocalCulture of the first Users row, or from
                            // "en-IN" when Users has no rows; DefaultIfEmpty covers only the
                            // no-row case. Without ORDER BY, which row counts as first is not
                            // fixed. A NULL LocalCulture, or a name that RegionInfo does not
                            // accept, makes the constructor throw and rolls the whole upgrade
                            // back. For "en-IN", CurrencySymbol is "₹" and ISOCurrencySymbol is
                            // "INR".
                            var region = new System.Globalization.RegionInfo(cnn.Query<string>("select LocalCulture from Users limit 1").DefaultIfEmpty("en-IN").First());
                            // Every company row gets two decimal places for amounts and for amount
                            // words, the region's symbol and ISO code, and 'paise' as the word
                            // after the decimal point whatever the region. Dapper binds the
                            // anonymous object's CurrencySymbol and ISOCurrencySymbol properties
                            // to @CurrencySymbol and @ISOCurrencySymbol by name.
                            cnn.Execute("update company  set Currency_No_Of_DecimalPlace=2, Currency_No_Of_DecimalPlace_AmountWord=2, Currency_Symbol=@CurrencySymbol, Currency_Formal_Name=@ISOCurrencySymbol, Currency_Rep_Word_After_Decimal='paise'  ", new { region.CurrencySymbol, region.ISOCurrencySymbol });
                        }

                    // Items.code was already added in the block above, so allow_Nill_Stock marks
                    // this block.
                    columns = cnn.Query("PRAGMA table_info(Items)");
                    if (columns != null)
                        if (columns.Where(s => s.name == "allow_Nill_Stock").Count() == 0)
                        {
                            // Both flags are added with no default, so existing items and defaults
                            // rows read NULL for them.
                            cnn.Execute(@"alter TABLE Items ADD allow_Nill_Stock BOOLEAN");
                            cnn.Execute(@"alter TABLE defaults ADD enable_item_name_edit_in_sales BOOLEAN");
                        }

                    columns = cnn.Query("PRAGMA table_info(Sales_invoice)");
                    if (columns != null)
                        if (columns.Where(s => s.name == "item_name").Count() == 0)
                        {
                            // Sales_invoice.item_name is the marker. The same block also adds
                            // Sales_header.note and Purchase_invoice.qty_free, which are not tied
                            // to a marker of their own.
                            cnn.Execute(@"alter TABLE Sales_invoice ADD item_name  VARCHAR (90)");

                            cnn.Execute("alter TABLE Sales_header ADD note  VARCHAR (500)");
                            cnn.Execute("alter TABLE Purchase_invoice ADD qty_free INTEGER");
                        }

                    columns = cnn.Query("PRAGMA table_info(Sales_header)");
                    if (columns != null)
                        if (columns.Where(s => s.name == "discount_coupon").Count() == 0)
                        {
                            // discount_coupon goes onto both Sales_header and Heads; the
                            // Sales_header column is the one the marker test checks.
                            cnn.Execute(@"alter TABLE Sales_header ADD discount_coupon  VARCHAR (20)");
                            cnn.Execute(@"alter TABLE Heads ADD discount_coupon  VARCHAR (20)");

                            // These CREATE statements have no IF NOT EXISTS. If Discount_Coupon,
                            // Discount_Items or one of these index names already exists, the batch
                            // fails and the run rolls back. Discount_Items pairs coupon_Id with
                            // item_Id and has no key of its own.
                            cnn.Execute(@"CREATE TABLE Discount_Coupon (
                                            Id                         INTEGER      PRIMARY KEY AUTOINCREMENT,
                                            code                       VARCHAR(20),
                                            name                       VARCHAR(50),
                                            discount_type              INTEGER,
                                            discount                   NUMERIC,
                                            discount_type_on           INTEGER,
                                            on_amount                  NUMERIC,
                                            upto_max_discount          NUMERIC,
                                            valid_from                 DATE,
                                            valid_to                   DATE,
                                            coupon_can_be_used         INTEGER,
                                            coupon_can_be_used_by_user INTEGER,
                                            claim_Count                INTEGER,
                                            disabled                   BOOLEAN,
                                            createdBy                  INTEGER,
                                            createdOn                  DATETIME       DEFAULT (datetime('now', 'localtime') ),
                                            modifiedBy                 INTEGER,
                                            modifiedOn                 DATETIME       DEFAULT (datetime('now', 'localtime') ),
                                            isDeleted                  BOOLEAN
                                        );


                                        CREATE INDEX coverindex_DiscountCoupon ON Discount_Coupon(
                                            Id,
                                            code,
                                            valid_from,
                                            valid_to,
                                            disabled
                                        );


                                        CREATE TABLE Discount_Items(
                                            coupon_Id INTEGER,
                                            item_Id   INTEGER
                                        );


                                        CREATE INDEX CoverIndex_DiscountItem ON Discount_Items(
                                            coupon_Id,
                                            item_Id
                                        );

                                        CREATE INDEX Discount_Items_Discountcoupon_Id ON Discount_Items(
                                            coupon_Id
                                        ); ");
                            // The three switches are added without defaults and are then set to 1
                            // for every defaults row by the update that follows.
                            cnn.Execute(@"alter TABLE defaults ADD enable_brokerage BOOLEAN");
                            cnn.Execute(@"alter TABLE defaults ADD enable_coupon BOOLEAN");
                            cnn.Execute(@"alter TABLE defaults ADD roundDecimaltoNearValue BOOLEAN");
                            cnn.Execute(@"update defaults set roundDecimaltoNearValue =1, enable_brokerage=1, enable_coupon=1");
                            // Purchase_header gains po_no and requestion_no in this block, even
                            // though the block is keyed on Sales_header.discount_coupon.
                            cnn.Execute(@"alter TABLE Purchase_header ADD po_no  VARCHAR (20)");
                            cnn.Execute(@"alter TABLE Purchase_header ADD requestion_no  VARCHAR (20)");

                        }
                    columns = cnn.Query("PRAGMA table_info(Purchase_invoice)");
                    if (columns != null)
                        if (columns.Where(s => s.name == "inv_no_forstock").Count() == 0)
                        {
                            // Keyed on Purchase_invoice.inv_no_forstock. The index named
                            // purcahse_return_purchase_no over Item_Id, inv_no_forstock and
                            // inv_dt_forStock is created without IF NOT EXISTS, so an existing
                            // index of that name fails the run.
                            cnn.Execute(@"alter TABLE Purchase_invoice ADD inv_no_forstock VARCHAR(20)");
                            cnn.Execute(@"alter TABLE Purchase_invoice ADD inv_dt_forStock DATETIME");

                            cnn.Execute(@"CREATE INDEX purcahse_return_purchase_no ON Purchase_invoice (
                                            Item_Id,
                                            inv_no_forstock,
                                            inv_dt_forStock
                                        );");

                            // Sales_header gains createdBy, createdOn and modifiedCount. No
                            // statement here fills modifiedCount, so it stays NULL on existing
                            // rows.
                            cnn.Execute(@"alter TABLE Sales_header ADD createdBy INTEGER");
                            cnn.Execute(@"alter TABLE Sales_header ADD createdOn   DATETIME ");
                            cnn.Execute(@"alter TABLE Sales_header ADD  modifiedCount   INTEGER");

                            // Existing sales headers get their creation fields copied from their
                            // modification fields. After this, each old row's createdBy equals its
                            // modifiedBy and its createdOn equals its modifiedOn.
                            cnn.Execute("update Sales_header set  createdBy=modifiedBy,createdOn =modifiedOn;");


                        }
                    columns = cnn.Query("PRAGMA table_info(Items)");
                    if (columns != null)
                        if (columns.Where(s => s.name == "group_Id").Count() == 0)
                        {
                            // group_Id must exist before the update below fills it and before the
                            // two indexes are rebuilt over it.
                            cnn.Execute(@"alter TABLE Items ADD group_Id INTEGER");
                            // Each item's group_Id is found by matching its gpname text to
                            // Item_groups.group_name, and an item with no matching group gets
                            // NULL. If the Sales_header block ran earlier in the same run,
                            // Item_groups ids are already renumbered, so the new ids are the ones
                            // stored.
                            cnn.Execute(@"update Items set group_Id = (select id from Item_groups where item_groups.group_name=items.gpname limit 1);");

                            // Both indexes are dropped and then recreated, because CREATE INDEX IF
                            // NOT EXISTS alone would keep an existing index with its old column
                            // list. IF EXISTS lets the drops pass when an index is missing.
                            cnn.Execute(@"DROP INDEX IF EXISTS [item-gpname];");
                            cnn.Execute(@"DROP INDEX IF EXISTS [CoverIndex-Items];");
                            cnn.Execute(@"CREATE INDEX if not exists [item-gpname] ON Items (
                                            group_Id
                                        );");
                            cnn.Execute(@"CREATE INDEX if not exists [CoverIndex-Items] ON Items (
                                            name,
                                            alias,
                                            group_Id,
                                            unit,
                                            vat_head_Id,
                                            rack_no,
                                            barcode,
                                            code
                                        );");

                            // Custom_field_master is keyed by Id and is filled at once with Ids 1
                            // to 80. label, show and print start as NULL in every row.
                            cnn.Execute(@"CREATE TABLE Custom_field_master (
                                                            Id    INTEGER      PRIMARY KEY
                                                                               UNIQUE
                                                                               NOT NULL,
                                                            label VARCHAR (80),
                                                            show  BOOLEAN,
                                                            print BOOLEAN
                                                        ); ");
                            // The UNION chain yields the 80 values 1 to 80. Custom_Field_Master
                            // here and Custom_field_master above name the same table, because
                            // SQLite table names are case-insensitive.
                            cnn.Execute(@" insert into Custom_Field_Master (Id)
                                            select 1 union  select 2 union select 3 union  select 4 union select 5 union select 6  union  select 7 union select 8 union select 9 union select 10 union
                                            select 11 union  select 12 union select 13 union  select 14 union select 15 union select 16  union  select 17 union select 18 union select 19 union select 20 union
                                            select 21 union  select 22 union select 23 union  select 24 union select 25 union select 26  union  select 27 union select 28 union select 29 union select 30 union
                                            select 31 union  select 32 union select 33 union  select 34 union select 35 union select 36  union  select 37 union select 38 union select 39 union select 40 union
                                            select 41 union  select 42 union select 43 union  select 44 union select 45 union select 46  union  select 47 union select 48 union select 49 union select 50 union
                                            select 51 union  select 52 union select 53 union select 54 union select 55 union select 56  union select 57 union select 58 union select 59 union select 60 union
                                            select 61 union select 62 union select 63 union select 64 union select 65 union select 66  union select 67 union select 68 union select 69 union select 70  union
                                            select 71 union select 72 union select 73 union select 74 union select 75 union select 76  union select 77 union select 78 union select 79 union select 80 ");

                            // Five fld columns go onto Purchase_header, Purchase_invoice, company,
                            // Heads and Sales_header, and ten onto Items. Purchase_header,
                            // Purchase_invoice and Sales_header get VARCHAR(30); company, Heads
                            // and Items get VARCHAR(100). Sales_invoice gets its fld columns
                            // later, in the alt_net_amount block.
                            cnn.Execute(@"alter TABLE Purchase_header ADD fld1 VARCHAR(30)");
                            cnn.Execute(@"alter TABLE Purchase_header ADD fld2 VARCHAR(30)");
                            cnn.Execute(@"alter TABLE Purchase_header ADD fld3 VARCHAR(30)");
                            cnn.Execute(@"alter TABLE Purchase_header ADD fld4 VARCHAR(30)");
                            cnn.Execute(@"alter TABLE Purchase_header ADD fld5 VARCHAR(30)");

                            // Loc_Id on Purchase_invoice here, and on Sales_invoice further down,
                            // must exist before the index rebuilds near the end of this block,
                            // which list Loc_Id.
                            cnn.Execute(@"alter TABLE Purchase_invoice ADD Loc_Id    INTEGER");
                            cnn.Execute(@"alter TABLE Purchase_invoice ADD fld1 VARCHAR(30)");
                            cnn.Execute(@"alter TABLE Purchase_invoice ADD fld2 VARCHAR(30)");
                            cnn.Execute(@"alter TABLE Purchase_invoice ADD fld3 VARCHAR(30)");
                            cnn.Execute(@"alter TABLE Purchase_invoice ADD fld4 VARCHAR(30)");
                            cnn.Execute(@"alter TABLE Purchase_invoice ADD fld5 VARCHAR(30)");

                            cnn.Execute(@"alter TABLE company ADD fld1 VARCHAR(100)");
                            cnn.Execute(@"alter TABLE company ADD fld2 VARCHAR(100)");
                            cnn.Execute(@"alter TABLE company ADD fld3 VARCHAR(100)");
                            cnn.Execute(@"alter TABLE company ADD fld4 VARCHAR(100)");
                            cnn.Execute(@"alter TABLE company ADD fld5 VARCHAR(100)");

                            cnn.Execute(@"alter TABLE Heads ADD fld1 VARCHAR(100)");
                            cnn.Execute(@"alter TABLE Heads ADD fld2 VARCHAR(100)");
                            cnn.Execute(@"alter TABLE Heads ADD fld3 VARCHAR(100)");
                            cnn.Execute(@"alter TABLE Heads ADD fld4 VARCHAR(100)");
                            cnn.Execute(@"alter TABLE Heads ADD fld5 VARCHAR(100)");
                            cnn.Execute(@"alter TABLE Items ADD fld1 VARCHAR(100)");
                            cnn.Execute(@"alter TABLE Items ADD fld2 VARCHAR(100)");
                            cnn.Execute(@"alter TABLE Items ADD fld3 VARCHAR(100)");
                            cnn.Execute(@"alter TABLE Items ADD fld4 VARCHAR(100)");
                            cnn.Execute(@"alter TABLE Items ADD fld5 VARCHAR(100)");
                            cnn.Execute(@"alter TABLE Items ADD fld6 VARCHAR(100)");
                            cnn.Execute(@"alter TABLE Items ADD fld7 VARCHAR(100)");
                            cnn.Execute(@"alter TABLE Items ADD fld8 VARCHAR(100)");
                            cnn.Execute(@"alter TABLE Items ADD fld9 VARCHAR(100)");
                            cnn.Execute(@"alter TABLE Items ADD fld10 VARCHAR(100)");

                            cnn.Execute(@"alter TABLE Sales_header ADD fld1 VARCHAR(30)");
                            cnn.Execute(@"alter TABLE Sales_header ADD fld2 VARCHAR(30)");
                            cnn.Execute(@"alter TABLE Sales_header ADD fld3 VARCHAR(30)");
                            cnn.Execute(@"alter TABLE Sales_header ADD fld4 VARCHAR(30)");
                            cnn.Execute(@"alter TABLE Sales_header ADD fld5 VARCHAR(30)");

                            cnn.Execute(@"alter TABLE Sales_invoice ADD Loc_Id    INTEGER");
                            // The composite primary key of ref_no, ref_dt and ledger_type allows
                            // one header row per combination of the three. ref_dt is NOT NULL.
                            cnn.Execute(@"CREATE TABLE Stock_register_header (
                                                ref_no      INTEGER,
                                                ref_dt      DATETIME       NOT NULL,
                                                ledger_type INTEGER        COLLATE NOCASE,
                                                particular  NVARCHAR (150),
                                                fld1        VARCHAR (100),
                                                fld2        VARCHAR (100),
                                                fld3        VARCHAR (100),
                                                fld4        VARCHAR (100),
                                                fld5        VARCHAR (100),
                                                createdBy   INTEGER,
                                                createdOn   DATETIME       DEFAULT (datetime('now', 'localtime') ),
                                                modifiedBy  INTEGER,
                                                modifiedOn  DATETIME       DEFAULT (datetime('now', 'localtime') ),
                                                PRIMARY KEY (
                                                    ref_no,
                                                    ref_dt,
                                                    ledger_type ) ); ");

                            // Stock_register shares ref_no, ref_dt and ledger_type with
                            // Stock_register_header, and its first index below starts with those
                            // columns. It has no primary key. The enable_free_qty block adds
                            // qty_free to this table, so that block needs this one to have run.
                            cnn.Execute(@"CREATE TABLE Stock_register (
                                                    Item_Id         INTEGER,
                                                    ref_no          INTEGER       COLLATE NOCASE,
                                                    ref_dt          DATETIME      COLLATE NOCASE,
                                                    Loc_Id          INTEGER,
                                                    ledger_type     INTEGER,
                                                    type            NVARCHAR (1)  COLLATE NOCASE,
                                                    mrp             NUMERIC,
                                                    lc              NUMERIC,
                                                    qty             NUMERIC,
                                                    qty_verified    NUMERIC,
                                                    rate            NUMERIC,
                                                    batch_no        NVARCHAR (30) COLLATE NOCASE,
                                                    batch_dt        DATETIME      COLLATE NOCASE,
                                                    expire_dt       DATETIME,
                                                    uom             INTEGER,
                                                    nil_stock       INTEGER,
                                                    fld1            VARCHAR (100),
                                                    fld2            VARCHAR (100),
                                                    fld3            VARCHAR (100),
                                                    fld4            VARCHAR (100),
                                                    fld5            VARCHAR (100) ); ");

                            cnn.Execute(@"CREATE INDEX [coverindex-stockregister-key] ON Stock_register (
                                                        ref_no,
                                                        ref_dt,
                                                        ledger_type,
                                                        type ); ");

                            cnn.Execute(@"CREATE INDEX [coverindiex-stock_register] ON Stock_register (
                                        Item_Id,
                                        ref_no,
                                        ref_dt,
                                        Loc_Id,
                                        ledger_type,
                                        type,
                                        mrp,
                                        qty,
                                        batch_no,
                                        batch_dt,
                                        uom ); ");

                            // Both counters are set to 1 in every defaults row. The three enable_
                            // switches that follow have no default and stay NULL on existing rows.
                            cnn.Execute(@"alter TABLE defaults ADD stockJournal_no INTEGER");
                            cnn.Execute(@"alter TABLE defaults ADD physicalStock_no INTEGER");
                            cnn.Execute(@"update defaults set stockJournal_no = 1, physicalStock_no=1  ");
                            cnn.Execute(@"alter TABLE defaults ADD enable_stock_journal BOOLEAN");
                            cnn.Execute(@"alter TABLE defaults ADD enable_stock_verification BOOLEAN");
                            cnn.Execute(@"alter TABLE defaults ADD enable_locations BOOLEAN");

                            // Each of the three indexes is dropped and recreated so that its
                            // column list includes Loc_Id, which was added above.
                            cnn.Execute(@"DROP INDEX IF EXISTS [Purchase_invoice_IX_Purchase_invoice_Batch];");
                            cnn.Execute(@"CREATE INDEX if not exists Purchase_invoice_IX_Purchase_invoice_Batch ON Purchase_invoice (
                                                        mrp,
                                                        batch_no,
                                                        batch_dt,
                                                        Item_Id,
                                                        qty,
                                                        rate,
                                                        Loc_Id  ); ");

                            // Replaces the ItemId index from the nil_stock block with the same
                            // columns plus Loc_Id.
                            cnn.Execute(@"DROP INDEX IF EXISTS [Purchase_invoice_IX_Purchase_invoice_ItemId];");
                            cnn.Execute(@"CREATE INDEX  if not exists Purchase_invoice_IX_Purchase_invoice_ItemId ON Purchase_invoice (
                                            Head_Id,
                                            Item_Id,
                                            bill_no,
                                            bill_dt,
                                            mrp,
                                            qty,
                                            rate,
                                            type,
                                            batch_no,
                                            batch_dt,
                                            uom,
                                            nil_stock,
                                            Loc_Id); ");

                            cnn.Execute(@"DROP INDEX IF EXISTS [Sales_invoice_IX_Sales_Invoice_Item];");
                            cnn.Execute(@"CREATE INDEX if not exists Sales_invoice_IX_Sales_Invoice_Item ON Sales_invoice (
                                        Item_Id,
                                        mrp,
                                        qty,
                                        type,
                                        batch_no,
                                        batch_dt,
                                        rate,
                                        Loc_Id); ");
                            // Locations is created without IF NOT EXISTS, so an existing table of
                            // that name fails the run and rolls it back.
                            cnn.Execute(@"CREATE TABLE Locations (
                                                    Id          INTEGER     PRIMARY KEY
                                                                            UNIQUE,
                                                    name        VARCHAR (100),
                                                    is_deleted BOOLEAN); ");
                        }
                    // enable_free_qty, the block's first column, marks this block.
                    columns = cnn.Query("PRAGMA table_info(defaults)");
                    if (columns != null)
                        if (columns.Where(s => s.name == "enable_free_qty").Count() == 0)
                        {
                            // Stock_register.qty_free needs the table created in the group_Id
                            // block, which runs before this block in the same call or in an
                            // earlier call.
                            cnn.Execute(@"alter TABLE defaults ADD enable_free_qty BOOLEAN");
                            cnn.Execute(@"alter TABLE Stock_register ADD qty_free NUMERIC");
                            cnn.Execute(@"alter TABLE company ADD company_logo BLOB");

                            cnn.Execute(@"alter TABLE Heads ADD dob DATETIME");
                            cnn.Execute(@"alter TABLE Heads ADD photo BLOB ");
                            cnn.Execute(@"alter TABLE Items ADD lc NUMERIC ");
                            cnn.Execute(@"alter TABLE Items ADD photo BLOB ");
                            // Each item's lc is copied from its mrp, so existing items start with
                            // lc equal to mrp. An item with a NULL mrp gets a NULL lc.
                            cnn.Execute(@"update items set lc=mrp ");

                            // RegisterationInfo starts empty. The alt_net_amount block adds
                            // SupportType to it.
                            cnn.Execute(@"CREATE TABLE RegisterationInfo (
                                                RegisteredDate DATETIME,
                                                Serial         VARCHAR (100),
                                                KeyInfo        VARCHAR (500),
                                                Company        VARCHAR (150),
                                                AgentName      VARCHAR (150),
                                                FromDate       DATETIME,
                                                ToDate         DATETIME );");
                        }

                    // alt_net_amount on Sales_header marks this block. It also needs
                    // RegisterationInfo from the block above.
                    columns = cnn.Query("PRAGMA table_info(Sales_header)");
                    if (columns != null)
                        if (columns.Where(s => s.name == "alt_net_amount").Count() == 0)
                        {
                            // Sales_invoice gets fld1 to fld5 here, as VARCHAR(30) like the fld
                            // columns on Sales_header and the Purchase tables.
                            cnn.Execute(@"alter TABLE Sales_invoice ADD fld1 VARCHAR(30)");
                            cnn.Execute(@"alter TABLE Sales_invoice ADD fld2 VARCHAR(30)");
                            cnn.Execute(@"alter TABLE Sales_invoice ADD fld3 VARCHAR(30)");
                            cnn.Execute(@"alter TABLE Sales_invoice ADD fld4 VARCHAR(30)");
                            cnn.Execute(@"alter TABLE Sales_invoice ADD fld5 VARCHAR(30)");

                            cnn.Execute(@"alter TABLE defaults ADD show_Item_profile_margin_in_Sales BOOLEAN");

                            // The alternate-currency settings on company are added with no values
                            // and stay NULL until set. alt_net_amount, the marker, is added after
                            // them.
                            cnn.Execute(@"alter TABLE company ADD EnableAltCurrency BOOLEAN");
                            cnn.Execute(@"alter TABLE company ADD AltCurrencyConvertionRate NUMERIC");
                            cnn.Execute(@"alter TABLE company ADD AltCurrency_Symbol VARCHAR(2)");
                            cnn.Execute(@"alter TABLE company ADD AltCurrency_Formal_Name  VARCHAR(50)");
                            cnn.Execute(@"alter TABLE company ADD AltCurrency_Rep_Word_After_Decimal  VARCHAR(50)");
                            cnn.Execute(@"alter TABLE company ADD AltCurrency_No_Of_DecimalPlace INTEGER");
                            cnn.Execute(@"alter TABLE Sales_header ADD alt_net_amount NUMERIC");

                            cnn.Execute(@"alter TABLE RegisterationInfo ADD SupportType INTEGER");
                        }

                    columns = cnn.Query("PRAGMA table_info(Items)");
                    if (columns != null)
                        if (columns.Where(s => s.name == "discount_per").Count() == 0)
                        {
                            // Items.discount_per is the marker. The discount, free-quantity-pack
                            // and splFld columns all start as NULL on existing items.
                            cnn.Execute(@"alter TABLE Items ADD discount_per NUMERIC");
                            cnn.Execute(@"alter TABLE Items ADD discount_max_amt NUMERIC");
                            cnn.Execute(@"alter TABLE Items ADD free_qty_pack NUMERIC");
                            cnn.Execute(@"alter TABLE Items ADD free_qty_pack_issue NUMERIC");
                            cnn.Execute(@"alter TABLE Items ADD splFld1 VARCHAR(100)");
                            cnn.Execute(@"alter TABLE Items ADD splFld2 VARCHAR(100)");
                            cnn.Execute(@"alter TABLE Items ADD splFld3 VARCHAR(100)");
                            cnn.Execute(@"alter TABLE Items ADD splFld4 VARCHAR(100)");
                            // software_type is created with a single row holding 0 in both flags.
                            // There is no IF NOT EXISTS, so an existing table of that name fails
                            // the run.
                            cnn.Execute(@"CREATE TABLE software_type ( IsMedical BOOLEAN,IsSupermarket BOOLEAN );");
                            cnn.Execute(@" insert into software_type (IsMedical,IsSupermarket) values (0,0)");
                            // retain_Interval joins the restoreToFileName column that the
                            // Sales_header block added to Backup_details.
                            cnn.Execute(@"alter TABLE Backup_details ADD retain_Interval NUMERIC");

                            // DROP TABLE without IF EXISTS requires an Interests table to be
                            // present; without it the batch fails and the run rolls back. No rows
                            // are copied from Interests, so Invoice_Payment_Details starts empty,
                            // with an index on party_id, bill_no, bill_dt, type and ref_type.
                            cnn.Execute(@"DROP TABLE Interests;
                                            CREATE TABLE Invoice_Payment_Details (
                                                party_id   INTEGER (5)   NOT NULL
                                                                         COLLATE NOCASE,
                                                bill_no    NVARCHAR (20) COLLATE NOCASE,
                                                bill_dt    DATETIME,
                                                type       NVARCHAR (1)  COLLATE NOCASE,
                                                ref_type   NVARCHAR (10) COLLATE NOCASE,
                                                amount     NUMERIC,
                                                crdr       NVARCHAR (2)  COLLATE NOCASE,
                                                interest_paid    NUMERIC,
                                                modifiedBy INTEGER,
                                                modifiedOn DATETIME      DEFAULT (datetime('now', 'localtime') ) 
                                            );
                                            CREATE INDEX coverindianIPD ON Invoice_Payment_Details (
                                                party_id,
                                                bill_no,
                                                bill_dt,
                                                type,
                                                ref_type );");
                        }


                    // This runs on every call, even when every guarded block was skipped. ver is
                    // written unchanged, with its dots, to every company row, and it is written
                    // inside the transaction so the stamp commits together with the schema
                    // changes.
                    cnn.Execute("update company  set application_vershion = @ver", new { ver });
                    // Commit makes every block that ran and the version stamp durable at the same
                    // moment.
                    transaction.Commit();
                }
                catch (Exception ex)
                {
                    // The error is logged and rethrown, so the caller knows the upgrade failed.
                    _logger.Error(ex);
                    // Rollback undoes every statement run so far in this call, including blocks
                    // that had finished before the failing one. The bare throw keeps the original
                    // stack trace and also skips the VACUUM after the using block.
                    transaction.Rollback();
                    throw;
                }
                }
            }
            // VACUUM runs after the connection is disposed, because it cannot run inside an open
            // transaction. It runs only when the upgrade committed.
            DbInstnace.VACUUMdb();
        }

    }
}
