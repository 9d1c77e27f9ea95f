using System;
using System.IO;
using System.Linq;
using System.Data.SQLite;
using System.Data;
using Dapper;
using Common;
using NLog;
using LocalResources;

namespace InventoryPlus
{
    public partial class MigrateDBInvPlus
    {
        /// <summary>
        /// Expects ver to be the dotted version string that will be written to
        /// company.application_vershion. Any failure rolls back every change and rethrows to the
        /// caller.
        /// </summary>
        public void updateToVer02710(string ver)
        {
            // Called with the version string after each dot is replaced by a hyphen, before any
            // connection is opened, so a version of "2.7.10" is passed as "2-7-10".
            takeBackupOfDataFile(ver.Replace(".", "-"));
            // The using block disposes the connection once the transaction is finished, whether it
            // committed or threw.
            using (var cn = new SQLiteConnection(DbInstnace.ConnectionString))
            {
                // The connection must be open before BeginTransaction can be called on it.
                cn.Open();
                // The statements below run on cn without passing tr. SQLite keeps a single
                // transaction per connection, so they still run inside it. Schema changes in
                // SQLite are transactional, so a rollback also undoes the added columns and
                // tables.
                using (var tr = cn.BeginTransaction())
                {
                    // Any exception from any statement is caught below, rolled back, logged and
                    // rethrown, so the caller can tell success from failure.
                    try
                    {
                       //check if exist or not
                        var softwareTypeColumns = cn.Query("PRAGMA table_info(software_type)");
                        if (softwareTypeColumns != null)
                        {
                            // IsJewellery acts as the marker for this first stage. Because the
                            // stage and its marker column commit together, finding the column
                            // means this stage's statements were already applied.
                            if (softwareTypeColumns.Where(s => s.name == "IsJewellery").Count() == 0)
                            {
                                //Please mention mandatorily in this manner 
                                //Begin
                                cn.Execute("alter TABLE software_type ADD IsJewellery BOOLEAN; ");
                                // EditMask and MaskType are new columns on Custom_field_master,
                                // and MaskType is then filled in for the rows that already exist.
                                cn.Execute("alter TABLE Custom_field_master ADD EditMask VARCHAR(50); ");
                                cn.Execute("alter TABLE Custom_field_master ADD MaskType VARCHAR(50); ");
                                // Every existing custom field gets MaskType 'Simple', so no row is
                                // left with NULL after the column is added.
                                cn.Execute("update Custom_field_master set MaskType='Simple'; ");
                                // These charge and discount columns on Sales_header are added
                                // without defaults, so existing sales rows read NULL for them.
                                cn.Execute("alter TABLE Sales_header ADD addOtherCharge_1 NUMERIC ");
                                cn.Execute("alter TABLE Sales_header ADD addOtherCharge_2 NUMERIC ");
                                cn.Execute("alter TABLE Sales_header ADD lessOtherCharge_1 NUMERIC ");
                                cn.Execute("alter TABLE Sales_header ADD additional_discount NUMERIC ");
                                // price_Id is added and then set to 1 on every existing sales
                                // header, so old rows point at price 1 instead of NULL.
                                cn.Execute("alter TABLE Sales_header ADD price_Id INTEGER ");
                                cn.Execute("update Sales_header set price_Id=1; ");
                                // expense_head is added to defaults and every defaults row is set
                                // to 5. The coupon stage later copies this column into
                                // Discount_Head_Id.
                                cn.Execute("alter TABLE defaults ADD expense_head INTEGER ");
                                cn.Execute("update defaults set expense_head=5; ");
                                // BOM_Header gets an autoincrement Id and a modifiedOn that
                                // defaults to the local time when a row is inserted. The
                                // delivery-charge stage later adds is_deleted to this table, so it
                                // must exist first.
                                cn.Execute(@"CREATE TABLE BOM_Header (
                                            Id         INTEGER        PRIMARY KEY AUTOINCREMENT
                                                                      NOT NULL,
                                            name                      NVARCHAR (100) COLLATE NOCASE,  
                                            Manufacture_Qty           NUMERIC,  
                                            modifiedBy                INTEGER,
                                            modifiedOn                DATETIME       DEFAULT (datetime('now', 'localtime') ) 
                                        ); ");
                                // BOM_Details has no key of its own and links to BOM_Header
                                // through BOM_Id. Loc_Id defaults to 1 when a row is inserted
                                // without a location.
                                cn.Execute(@"CREATE TABLE BOM_Details (
                                        BOM_Id                    INTEGER,    
                                        Item_Id                   INTEGER,     
                                        product_type              INTEGER,    
                                        Loc_Id                    INTEGER  DEFAULT (1),    
                                        Qty                       NUMERIC  ); ");
                                // Purchase_invoice.discount must exist before the purchase stage
                                // computes amount, because that calculation reads it.
                                cn.Execute("alter TABLE Purchase_invoice ADD discount NUMERIC ");
                                // Five free-text columns, splFld1 through splFld5, are added to
                                // Sales_invoice with a limit of 100 characters each.
                                cn.Execute("alter TABLE Sales_invoice ADD splFld1 VARCHAR(100)");
                                cn.Execute("alter TABLE Sales_invoice ADD splFld2 VARCHAR(100)");
                                cn.Execute("alter TABLE Sales_invoice ADD splFld3 VARCHAR(100)");
                                cn.Execute("alter TABLE Sales_invoice ADD splFld4 VARCHAR(100)");
                                cn.Execute("alter TABLE Sales_invoice ADD splFld5 VARCHAR(100)");
                                // markup is added to Item_rates with no value, so existing rates
                                // read NULL.
                                cn.Execute("alter TABLE Item_rates ADD markup NUMERIC;  ");
                                // IsEnterprise, EnterpriseType and Enterprise_Partner_Id are added
                                // to RegisterationInfo and left NULL on existing rows.
                                cn.Execute("alter TABLE RegisterationInfo ADD IsEnterprise BOOLEAN;  ");
                                cn.Execute("alter TABLE RegisterationInfo ADD EnterpriseType VARCHAR(100)");
                                cn.Execute("alter TABLE RegisterationInfo ADD Enterprise_Partner_Id VARCHAR(100)");
                                //End
                            }
                        }
                        // This column list is a snapshot taken before any Sales_header change made
                        // in this stage. That is why Sales_header is queried again further down,
                        // before its delivery_charge check.
                        var salesHeaderColumns = cn.Query("PRAGMA table_info(Sales_header)");
                        if (salesHeaderColumns != null)
                        {
                            // fld6 is both the marker for this stage and one of the columns it
                            // adds. Once this stage commits, a later run finds fld6 and skips the
                            // stage.
                            if (salesHeaderColumns.Where(s => s.name == "fld6").Count() == 0)
                            {
                                //Please mention mandatorily in this manner 
                                //Begin
                                cn.Execute("alter TABLE software_type ADD IsTravelAgencies BOOLEAN; ");
                                // fld6 through fld10 are added to Sales_header as VARCHAR(100)
                                // columns.
                                cn.Execute("alter TABLE Sales_header ADD fld6 VARCHAR(100)");
                                cn.Execute("alter TABLE Sales_header ADD fld7 VARCHAR(100)");
                                cn.Execute("alter TABLE Sales_header ADD fld8 VARCHAR(100)");
                                cn.Execute("alter TABLE Sales_header ADD fld9 VARCHAR(100)");
                                cn.Execute("alter TABLE Sales_header ADD fld10 VARCHAR(100)");
                                //End
                            }
                        }
                        // The marker for this stage is Enterprise_Partner_Info, which this stage
                        // adds. The first stage's RegisterationInfo columns do not affect this
                        // check.
                        var registrationInfoColumns = cn.Query("PRAGMA table_info(RegisterationInfo)");
                        if (registrationInfoColumns != null)
                        {
                            // When Enterprise_Partner_Info is missing, this stage adds it along
                            // with two more columns and registers one new report row.
                            if (registrationInfoColumns.Where(s => s.name == "Enterprise_Partner_Info").Count() == 0)
                            {
                                //Please mention mandatorily in this manner 
                                //Begin
                                cn.Execute("alter TABLE RegisterationInfo ADD Enterprise_Partner_Info  VARCHAR(500); ");
                                // IsOthers joins IsJewellery and IsTravelAgencies as flags on
                                // software_type, and all three are left NULL on existing rows.
                                cn.Execute("alter TABLE software_type ADD IsOthers BOOLEAN; ");
                                // discount_per is added to Sales_invoice and left NULL on existing
                                // rows.
                                cn.Execute("alter TABLE Sales_invoice ADD discount_per NUMERIC; ");
                                // Registers report Id 27 in Reports_Info with an explicit Id and
                                // filename. Nothing in this stage checks for an existing Id 27.
                                cn.Execute("INSERT INTO Reports_Info (Id, name, report_type, file, draft_file, is_draft, permission, filename, modifiedBy, modifiedOn) VALUES (27, 'Trading Account', 4, NULL, NULL, NULL, NULL, 'TradingAc.repx', 1, datetime('2017-08-03 07:30:19')); ");

                                //End
                            }
                        }
                        // The purchase amount column is the marker for this stage, which also adds
                        // the additional-tax columns and copies the default ledger heads.
                        var purchaseInvoiceColumns = cn.Query("PRAGMA table_info(Purchase_invoice)");
                        if (purchaseInvoiceColumns != null)
                        {
                            // When Purchase_invoice.amount is missing, the whole stage runs,
                            // including the new scheduling tables.
                            if (purchaseInvoiceColumns.Where(s => s.name == "amount").Count() == 0)
                            {
                                //Please mention mandatorily in this manner 
                                //Begin
                                cn.Execute("alter TABLE Purchase_invoice ADD amount NUMERIC ");
                                // Fills the new amount as lc times qty minus discount, rounded to
                                // two places, with a NULL discount treated as 0. For example, lc
                                // 12.5, qty 3 and discount 2 give 37.5 - 2 = 35.5; the same row
                                // with a NULL discount gives 37.5.
                                cn.Execute("update Purchase_invoice set amount=(ROUND((lc*qty)-(ifnull(discount,0)),2)) ");
                                // Five additional-tax columns are added to Tax_Informations: an
                                // enable flag, a valuation type, a name, a percentage and a head
                                // id.
                                cn.Execute("alter TABLE Tax_Informations ADD additional_tax_enable BOOLEAN;  ");
                                cn.Execute("alter TABLE Tax_Informations ADD additional_tax_valuationType INTEGER;  ");
                                cn.Execute("alter TABLE Tax_Informations ADD additional_tax_name VARCHAR(50) ");
                                cn.Execute("alter TABLE Tax_Informations ADD additional_tax_percentage NUMERIC ");
                                cn.Execute("alter TABLE Tax_Informations ADD additional_tax_head_Id INTEGER ");
                                // Sales_invoice and Purchase_invoice each get valuation type,
                                // percentage and amount columns for the additional tax. Existing
                                // rows stay NULL.
                                cn.Execute("alter TABLE Sales_invoice ADD additional_tax_valuationType INTEGER ");
                                cn.Execute("alter TABLE Sales_invoice ADD additional_tax_per NUMERIC ");
                                cn.Execute("alter TABLE Sales_invoice ADD additional_tax_amt NUMERIC ");
                                cn.Execute("alter TABLE Purchase_invoice ADD additional_tax_valuationType NUMERIC ");
                                cn.Execute("alter TABLE Purchase_invoice ADD additional_tax_per NUMERIC ");
                                cn.Execute("alter TABLE Purchase_invoice ADD additional_tax_amt NUMERIC ");
                                // Four head-id columns are added to defaults and are filled by the
                                // next statement.
                                cn.Execute("alter TABLE defaults ADD sales_Head_Id INTEGER ");
                                cn.Execute("alter TABLE defaults ADD SalesReturn_Head_Id INTEGER ");
                                cn.Execute("alter TABLE defaults ADD purchase_Head_Id INTEGER ");
                                cn.Execute("alter TABLE defaults ADD purchaseReturn_Head_Id INTEGER ");
                                // Each head column in defaults is copied from a single Item_groups
                                // row chosen by LIMIT 1 with no ORDER BY. If Item_groups has no
                                // rows, every subquery returns NULL and the columns stay NULL.
                                cn.Execute(@"update defaults set sales_Head_Id= (select sales_Head_Id from Item_groups limit 1),
                                           SalesReturn_Head_Id= (select SalesReturn_Head_Id from Item_groups limit 1),
                                           purchase_Head_Id= (select purchase_Head_Id from Item_groups limit 1), 
                                           purchaseReturn_Head_Id= (select purchaseReturn_Head_Id from Item_groups limit 1)");
                                // Reports 16 and 17 are renamed by Id. If either Id is absent, the
                                // update changes nothing and raises no error.
                                cn.Execute("update Reports_Info set name='Invoice Report' where id=16 ");
                                cn.Execute("update Reports_Info set name='Invoice Summary Report' where id=17 ");
                                // Adds report Id 28 to Reports_Info with a fixed modifiedOn value.
                                cn.Execute("INSERT INTO Reports_Info (Id, name, report_type, file, draft_file, is_draft, permission, filename, modifiedBy, modifiedOn) VALUES (28, 'Day Book', 4, NULL, NULL, NULL, NULL, 'rptDayBook.repx', 1, datetime('2017-08-12 07:30:19')); "); 
                                // Sales headers that carry Head_Id 0 are moved to Head_Id 1. Rows
                                // with any other Head_Id are left as they are.
                                cn.Execute("update Sales_header set Head_Id=1 where Head_Id=0 ");
                                // ScheduledReports stores one row per scheduled report, with
                                // timing, output and email settings. Its primary key Id is
                                // NUMERIC, not autoincrement, so whoever inserts rows must supply
                                // the Id.
                                cn.Execute(@"CREATE TABLE ScheduledReports (
                                            Id                    NUMERIC,
                                            Description           VARCHAR (100),
                                            Report_ID             NUMERIC,
                                            Company_Name          VARCHAR (500),
                                            Path                  VARCHAR (500),
                                            Week                  VARCHAR (100),
                                            Hours                 NUMERIC,
                                            Minute                NUMERIC,
                                            Last_Run_Date         DATETIME,
                                            Next_Run_Date         DATETIME,
                                            Output_Format         VARCHAR,
                                            Email_Id              VARCHAR (500),
                                            Email_Subject         VARCHAR (500),
                                            Email_Message         VARCHAR (5000),
                                            File_Server_Path      VARCHAR (500),
                                            Last_Execution_Status VARCHAR (100),
                                            Failure_Reason        VARCHAR (5000),
                                            Parameters            VARCHAR (500),
                                            PRIMARY KEY (
                                                Id )); ");
                                // This index on Report_ID speeds up finding the schedules that
                                // belong to a report.
                                cn.Execute(@"CREATE INDEX idxScheduledReportsReportID ON ScheduledReports (
                                                Report_ID ); ");
                                // ScheduleDetails has no key. Rows link back to ScheduledReports
                                // through ScheduleReports_Id and record each run's dates, status
                                // and failure reason.
                                cn.Execute(@"CREATE TABLE ScheduleDetails (
                                            ScheduleReports_Id NUMERIC,
                                            Report_Id          NUMERIC,
                                            Start_Date         DATETIME,
                                            Actual_Start_Date  DATETIME,
                                            End_Date           DATETIME,
                                            Status             VARCHAR (100),
                                            Failure_Reason     VARCHAR (5000),
                                            Output_Format      VARCHAR (100),
                                            EmailId            VARCHAR (5000),
                                            File_Server_Path   VARCHAR (500)  ); ");
                                // This composite index covers lookups by report first and then by
                                // schedule.
                                cn.Execute(@"CREATE INDEX idxScheduledDetaildReportID ON ScheduleDetails (
                                            Report_Id,
                                            ScheduleReports_Id); ");
                                // A single Execute call carries the CREATE and three INSERTs
                                // separated by semicolons, and all of them run on this connection.
                                // Frequency Ids 1 to 3 are seeded explicitly.
                                cn.Execute(@"CREATE TABLE ScheduleFrequency (Id INTEGER PRIMARY KEY AUTOINCREMENT, FrequencyName VARCHAR (100));
                                          INSERT INTO ScheduleFrequency (Id, FrequencyName) VALUES (1, 'DAILY');
                                          INSERT INTO ScheduleFrequency (Id, FrequencyName) VALUES (2, 'WEEK END');
                                          INSERT INTO ScheduleFrequency (Id, FrequencyName) VALUES (3, 'MONTH END');");
                                //End
                            }
                        }
                        // The defaults column list is read here, after the earlier stages have
                        // already added expense_head and the head-id columns.
                        var defaultsColumns = cn.Query("PRAGMA table_info(defaults)");
                        if (defaultsColumns != null)
                        {
                            // This stage adds only the free_qty_include_in_stock flag and leaves
                            // it NULL on existing rows.
                            if (defaultsColumns.Where(s => s.name == "free_qty_include_in_stock").Count() == 0)
                            {
                                //Please mention mandatorily in this manner 
                                //Begin
                                cn.Execute("alter TABLE defaults ADD free_qty_include_in_stock BOOLEAN; ");
                                //End
                            }
                        }
                        // The marker is additional_tax_amount. This stage creates the estimation
                        // tables that the next two stages rely on.
                        var taxInformationsColumns = cn.Query("PRAGMA table_info(Tax_Informations)");
                        if (taxInformationsColumns != null)
                        {
                            // When additional_tax_amount is missing, every table and report row of
                            // the estimation feature is created in this stage.
                            if (taxInformationsColumns.Where(s => s.name == "additional_tax_amount").Count() == 0)
                            {
                                //Please mention mandatorily in this manner 
                                //Begin
                                cn.Execute("alter TABLE Tax_Informations ADD additional_tax_amount NUMERIC; ");
                                // additional_tax_include joins additional_tax_amount on
                                // Tax_Informations, and each invoice table gets two quantity-based
                                // additional-tax columns.
                                cn.Execute("alter TABLE Tax_Informations ADD additional_tax_include BOOLEAN; ");
                                cn.Execute("alter TABLE Purchase_invoice ADD additional_tax_qty_rate NUMERIC; ");
                                cn.Execute("alter TABLE Purchase_invoice ADD additional_tax_qty_amt NUMERIC; ");
                                cn.Execute("alter TABLE Sales_invoice ADD additional_tax_qty_rate NUMERIC; ");
                                cn.Execute("alter TABLE Sales_invoice ADD additional_tax_qty_amt NUMERIC; ");
                                // allow_Nill_Stock and enable_estimation are added to defaults.
                                // The company stage later sets enable_estimation to 1.
                                cn.Execute("alter TABLE defaults ADD allow_Nill_Stock BOOLEAN;");
                                cn.Execute("alter TABLE defaults ADD enable_estimation BOOLEAN;");
                                // Estimation_header has no key constraint. bill_no is indexed just
                                // below, and modifiedOn defaults to the local time on insert.
                                cn.Execute(@"CREATE TABLE Estimation_header (
                                            bill_no     INTEGER,
                                            bill_dt     DATETIME,
                                            ref_no      NVARCHAR(20),
                                            Head_Id     INTEGER,
                                            sales_bill_no     INTEGER,
                                            sales_bill_dt     DATETIME,
                                            particular  NVARCHAR(150),
                                            net_amount  NUMERIC,
                                            Add_other   NUMERIC,
                                            less_other  NUMERIC,
                                            fld1        VARCHAR(30),
                                            fld2        VARCHAR(30),
                                            fld3        VARCHAR(30),
                                            fld4        VARCHAR(30),
                                            fld5        VARCHAR(30),
                                            modifiedBy  INTEGER,
                                            modifiedOn  DATETIME       DEFAULT(datetime('now', 'localtime')) ); ");
                                // This index lets estimation headers be looked up by bill_no.
                                cn.Execute(@"CREATE INDEX estimation_Header_id ON Estimation_header (bill_no);");
                                // Estimation_details mirrors an invoice line, including the
                                // additional-tax columns. It has no Loc_Id yet; the company stage
                                // adds Loc_Id and then indexes on it.
                                cn.Execute(@"CREATE TABLE Estimation_details (
                                                        Head_Id                 INTEGER,
                                                        bill_no                 INTEGER,
                                                        bill_dt                 DATETIME,
                                                        Item_Id                 INTEGER,
                                                        batch_no                NVARCHAR (30) COLLATE NOCASE,
                                                        mrp                     NUMERIC,
                                                        rate                    NUMERIC,
                                                        qty                     NUMERIC,
                                                        uom                     INTEGER,
                                                        discount                NUMERIC,
                                                        vat_amt                 NUMERIC,
                                                        vat_per                 NUMERIC,
                                                        sec_tax_per             NUMERIC,
                                                        sec_tax_amt             NUMERIC,
                                                        compound_tax            BOOLEAN,
                                                        inter_tax_per           INTEGER,
                                                        inter_tax_amt           INTEGER,
                                                        inter_compound_tax      BOOLEAN,
                                                        additional_tax_per      NUMERIC,
                                                        additional_tax_amt      NUMERIC,
                                                        additional_tax_qty_rate NUMERIC,
                                                        additional_tax_qty_amt  NUMERIC,
                                                        tax_included            BOOLEAN,
                                                        amount                  NUMERIC,
                                                        fld1                    VARCHAR (30),
                                                        fld2                    VARCHAR (30),
                                                        fld3                    VARCHAR (30),
                                                        fld4                    VARCHAR (30),
                                                        fld5                    VARCHAR (30)
                                                    );");
                                // This index lets estimation lines be looked up by bill_no.
                                cn.Execute(@"CREATE INDEX estimation_details_id ON Estimation_details (bill_no);");
                                // Estimation_address holds the delivery address for each
                                // estimation bill, keyed by bill_no, bill_dt and Head_Id without a
                                // constraint.
                                cn.Execute(@"CREATE TABLE Estimation_address (
                                            bill_no  INTEGER,
                                            bill_dt  DATETIME,
                                            Head_Id  INT,
                                            Name     NVARCHAR (100),
                                            Address1 NVARCHAR (50),
                                            Address2 NVARCHAR (50),
                                            city     NVARCHAR (100),
                                            state    VARCHAR (100),
                                            country  VARCHAR (100),
                                            zipcode  VARCHAR (6),
                                            phone    VARCHAR (15),
                                            Email    VARCHAR (30)  );");
                                // This index lets estimation addresses be looked up by bill_no.
                                cn.Execute(@"CREATE INDEX estimation_Estimation_address_id ON Estimation_address (bill_no);");
                                // Registers report Ids 29 to 33. The WorkOrder_Settings row
                                // inserted below stores 29 as its bill format, which matches the
                                // 'Estimation A4' report added here.
                                cn.Execute(@"INSERT INTO Reports_Info(Id, name, report_type, file, draft_file, is_draft, permission, filename, modifiedBy, modifiedOn) VALUES(29, 'Estimation A4', 7, NULL, NULL, NULL, 0, 'EstimationA4.repx', 1, '2017-08-28 07:30:19');");
                                cn.Execute(@"INSERT INTO Reports_Info(Id, name, report_type, file, draft_file, is_draft, permission, filename, modifiedBy, modifiedOn) VALUES(30, 'Estimation 4Inches', 7, NULL, NULL, NULL, 0, 'Estimation4inch.repx', 1, '2017-08-28 07:30:19');");
                                cn.Execute(@"INSERT INTO Reports_Info(Id, name, report_type, file, draft_file, is_draft, permission, filename, modifiedBy, modifiedOn) VALUES(31, 'Role 2 labels', 2, NULL, NULL, NULL, 0, 'rptLabel2x2.repx', 1, '2017-08-28 07:30:19');");
                                cn.Execute(@"INSERT INTO Reports_Info(Id, name, report_type, file, draft_file, is_draft, permission, filename, modifiedBy, modifiedOn) VALUES(32, 'Estimation Details', 8, NULL, NULL, NULL, 0, 'rptEstimationDetails.repx', 1, '2017-08-28 07:30:19');");
                                cn.Execute(@"INSERT INTO Reports_Info(Id, name, report_type, file, draft_file, is_draft, permission, filename, modifiedBy, modifiedOn) VALUES(33, 'Estimation Summary', 8, NULL, NULL, NULL, 0, 'rptEstimationSummary.repx', 1, '2017-08-28 07:30:19');");
                                // WorkOrder_Settings holds the estimation print settings. It is
                                // seeded with exactly one row a few statements below.
                                cn.Execute(@"CREATE TABLE WorkOrder_Settings (
                                                            Estimationt_No INTEGER,
                                                            Estimation_printer_name     NVARCHAR (100),
                                                            EstimationBill_Format     NVARCHAR (100),
                                                            EstimatePrint              BOOLEAN,
                                                            EstimatePrintpreview       BOOLEAN,
                                                            modifiedBy  INTEGER,
                                                            modifiedOn  DATETIME       DEFAULT(datetime('now', 'localtime')) ); ");
                                // Inserts custom field Ids 81 to 100, which is 20 rows, in a
                                // single statement. The UNION removes duplicates, so each Id
                                // appears once, and every other column of these rows starts as
                                // NULL.
                                cn.Execute(@"insert into Custom_Field_Master(Id)
                                            select 81 union select 82 union select 83 union select 84 union select 85 union select 86  union select 87 union select 88 union select 89 union select 90 union select 91 union select 92 union select 93 union select 94 union select 95 union select 96  union select 97 union select 98 union select 99 union select 100; ");
                                // Runs the MaskType update again so the 20 rows just inserted also
                                // get 'Simple' and do not stay NULL.
                                cn.Execute("update Custom_field_master set MaskType='Simple'; ");
                                // Seeds the single settings row: estimation number 1, bill format
                                // 29, printing and preview both turned on, and a fixed printer
                                // name.
                                cn.Execute("INSERT INTO WorkOrder_Settings(Estimationt_No,EstimationBill_Format,EstimatePrint,EstimatePrintpreview,Estimation_printer_name) VALUES(1,29,1,1,'Microsoft XPS Document Writer');");
                                // tax_included is added to Sales_invoice and then filled from item
                                // rates.
                                cn.Execute("alter TABLE Sales_invoice ADD tax_included BOOLEAN;");
                                // Each sales line copies is_tax_inclusive from the first
                                // item_rates row with the same item id. A line whose item has no
                                // rate row gets NULL.
                                cn.Execute("update Sales_invoice  set tax_included=(select itm.is_tax_inclusive from item_rates itm where Sales_invoice.item_id=itm.Item_Id limit 1); ");
                                //End
                            }
                        }
                        // Estimation_header is created by the stage above. Because the check runs
                        // on the same connection, a table created earlier in this call is already
                        // visible here.
                        var estimationHeaderColumns = cn.Query("PRAGMA table_info(Estimation_header)");
                        if (estimationHeaderColumns != null)
                        {
                            // price_Id is the marker. This stage gives estimation and purchase
                            // headers the same default price_Id of 1 that sales headers received
                            // in the first stage.
                            if (estimationHeaderColumns.Where(s => s.name == "price_Id").Count() == 0)
                            {
                                // Adds price_Id to Estimation_header and Purchase_header, and a
                                // loyalty_balance to Heads that is left NULL.
                                cn.Execute("alter TABLE Estimation_header ADD price_Id INTEGER; ");
                                cn.Execute("alter TABLE Purchase_header ADD price_Id INTEGER; ");
                                cn.Execute("alter TABLE Heads ADD loyalty_balance NUMERIC; ");
                                // Existing estimation and purchase headers are set to price_Id 1
                                // so no row stays NULL.
                                cn.Execute("update Estimation_header set price_Id=1; ");
                                cn.Execute("update Purchase_header set price_Id=1; ");
                                // Overwrites serverURL1 in every SMS_Settings row with a fixed
                                // address. The company stage runs the same update, so whichever of
                                // the two stages runs sets it.
                                cn.Execute("update SMS_Settings set serverURL1='http://sms.provider.example/api/'; ");
                            }
                        }
                        // The company.state column is the marker for the largest stage, which
                        // brings in locations, item categories, soft-delete flags and the rebuilt
                        // indexes.
                        var companyColumns = cn.Query("PRAGMA table_info(company)");
                        if (companyColumns != null)
                        {
                            // This stage assumes that Estimation_details, defaults.expense_head
                            // and defaults.enable_estimation already exist, because earlier stages
                            // create them.
                            if (companyColumns.Where(s => s.name == "state").Count() == 0)
                            {
                                cn.Execute("alter TABLE company ADD state NVARCHAR (200);");
                                cn.Execute("alter TABLE company ADD country NVARCHAR (200);");
                                cn.Execute("alter TABLE company ADD zipcode NVARCHAR (6);");
                                cn.Execute("update SMS_Settings set serverURL1='http://sms.provider.example/api/'; ");
                                // These loyalty-redemption and transport columns on Sales_header
                                // start as NULL for existing sales.
                                cn.Execute("alter TABLE Sales_header ADD Redeem_Points INTEGER;");
                                cn.Execute("alter TABLE Sales_header ADD Redeem_Amount NUMERIC;");
                                cn.Execute("alter TABLE Sales_header ADD Transportation_Mode NVARCHAR (50);");
                                cn.Execute("alter TABLE Sales_header ADD Vehicle_no NVARCHAR (50);");
                                cn.Execute("alter TABLE Sales_header ADD Supply_datetime DATETIME;");
                                // Rate_per_points and Discount_Head_Id are added to
                                // Discount_Coupon. Only coupons with discount_type_on 3 are filled
                                // by the next two statements.
                                cn.Execute("alter TABLE Discount_Coupon ADD Rate_per_points NUMERIC;");
                                cn.Execute("alter TABLE Discount_Coupon ADD Discount_Head_Id INTEGER;");
                                cn.Execute("update Discount_Coupon set Rate_per_points =1 where discount_type_on=3;");
                                // The discount head is copied from the expense_head column that
                                // the first stage added to defaults. If defaults has no rows, the
                                // subquery returns NULL.
                                cn.Execute("update Discount_Coupon set Discount_Head_Id =(select expense_head from defaults limit 1) where discount_type_on=3;");
                                // Loc_Id must be added to Estimation_details before it is set to 1
                                // below and before it is used in coverindex_estimation_details.
                                cn.Execute("alter TABLE Estimation_details ADD Loc_Id INTEGER;");
                                // Five free-text columns, fld1 through fld5, are added to cashbook
                                // with a limit of 30 characters each.
                                cn.Execute("alter TABLE cashbook ADD fld1 VARCHAR(30);");
                                cn.Execute("alter TABLE cashbook ADD fld2 VARCHAR(30);");
                                cn.Execute("alter TABLE cashbook ADD fld3 VARCHAR(30);");
                                cn.Execute("alter TABLE cashbook ADD fld4 VARCHAR(30);");
                                cn.Execute("alter TABLE cashbook ADD fld5 VARCHAR(30);");
                                // Locations may already have is_deleted, so this nested check adds
                                // the column only when it is absent. The insert that follows names
                                // that column and would fail without it.
                                var locationsColumns = cn.Query("PRAGMA table_info(Locations)");
                                if (locationsColumns != null)
                                {
                                    if (locationsColumns.Where(s => s.name == "is_deleted").Count() == 0)
                                    {
                                        cn.Execute("alter TABLE Locations ADD is_deleted BOOLEAN;");
                                    }
                                }
                                // Seeds location Id 1, named 'Primary', as not deleted. The
                                // updates below point users, items, invoice lines, stock rows and
                                // estimation lines at this location.
                                cn.Execute("INSERT INTO Locations(Id,name,is_deleted) VALUES(1,'Primary',0);");
                                // Default_Loc_Id is added to Users, and then every user is set to
                                // location 1.
                                cn.Execute("alter TABLE Users ADD Default_Loc_Id INTEGER;");
                                cn.Execute("update Users set Default_Loc_Id=1; ");
                                // The Loc_Id and Default_Loc_Id columns in these updates are
                                // assumed to exist already. A missing column makes the statement
                                // fail and the whole upgrade roll back.
                                cn.Execute("update Items set Default_Loc_Id=1; ");
                                cn.Execute("update Sales_invoice set Loc_Id=1; ");
                                cn.Execute("update Purchase_invoice set Loc_Id=1; ");
                                cn.Execute("update Stock_register set Loc_Id=1; ");
                                cn.Execute("update Estimation_details set Loc_Id=1; ");
                                // Layout_Info stores a saved layout as a BLOB per user and layout
                                // type, and it is indexed on those two columns in the next
                                // statement.
                                cn.Execute(@"CREATE TABLE Layout_Info (Id INTEGER  PRIMARY KEY AUTOINCREMENT,
                                                        user_Id     INTEGER,layout_type INTEGER,file BLOB,modifiedOn  DATETIME ); ");
                                cn.Execute("CREATE INDEX layoutInfo_CoverIndex ON Layout_Info ( user_Id, layout_type); ");
                                // The old index is dropped and rebuilt with Loc_Id as its first
                                // column, so lookups by location and item can use it. Because this
                                // DROP has no IF EXISTS, it expects the index to be present.
                                cn.Execute(@"DROP INDEX Sales_invoice_IX_Sales_Invoice_Item;
                                                CREATE INDEX Sales_invoice_IX_Sales_Invoice_Item ON Sales_invoice (
                                                Loc_Id,Item_Id,mrp,qty,type,batch_no,batch_dt ); ");
                                // Drops the bracketed index name and creates a new index under an
                                // underscore name, now ending in Loc_Id.
                                cn.Execute(@"DROP INDEX [coverindiex-stock_register];
                                                CREATE INDEX coverindiex_stock_register ON Stock_register (
                                                Item_Id,ref_no,ref_dt,type,mrp,qty,batch_no,batch_dt,uom,ledger_type,Loc_Id);");
                                // This index covers estimation lines by bill, location and item.
                                cn.Execute("CREATE INDEX coverindex_estimation_details ON Estimation_details ( bill_no,Loc_Id,Item_Id);");
                                // Turns on estimation and locations in every defaults row, now
                                // that their tables and Loc_Id values are in place.
                                cn.Execute("update defaults set enable_estimation=1,enable_locations=1; ");
                                // These two statements fill the purchase and sales head ids from
                                // the first Item_groups row again, in the same way as the purchase
                                // stage does.
                                cn.Execute("update defaults set purchase_Head_Id=(select purchase_Head_Id from item_groups limit 1),purchaseReturn_Head_Id=(select purchaseReturn_Head_Id from item_groups limit 1); ");
                                cn.Execute("update defaults set sales_Head_Id=(select sales_Head_Id from item_groups limit 1),SalesReturn_Head_Id=(select SalesReturn_Head_Id from item_groups limit 1); ");
                                // Item_Category stores a tree through its under column. Category 1
                                // is seeded as the root below.
                                cn.Execute(@" CREATE TABLE Item_Category (
                                                        Id             INTEGER       PRIMARY KEY AUTOINCREMENT NOT NULL,
                                                        Category_name  NVARCHAR (90) COLLATE NOCASE,
                                                        under          INTEGER,
                                                        is_deleted     BOOLEAN,
                                                        modifiedBy     INTEGER,
                                                        modifiedOn     DATETIME      DEFAULT (datetime('now', 'localtime') ) ); ");
                                // This index covers Id, under and is_deleted, the columns used to
                                // walk the category tree and skip deleted categories.
                                cn.Execute("CREATE INDEX Item_Category_CoverIndex ON Item_Category ( Id, under, is_deleted);");
                                cn.Execute("INSERT INTO Item_Category(Id,Category_name,is_deleted,modifiedBy,modifiedOn) VALUES(1,'Primary',0,1,'2017-10-08 04:30:19');");
                                // Items.category_Id is added here but not filled in this method,
                                // so existing items keep NULL.
                                cn.Execute("alter TABLE Items ADD category_Id INTEGER;");
                                // The trial columns are added, and only TrialDuration receives a
                                // value, 30 for every company row; TrialFromDate stays NULL.
                                cn.Execute("alter TABLE company ADD TrialFromDate DATETIME; ");
                                cn.Execute("alter TABLE company ADD TrialDuration NUMERIC; ");
                                cn.Execute("update company set TrialDuration=30;");
                                // Adds RegistrationId and NumberOfClients to RegisterationInfo;
                                // both are filled by the statements that follow.
                                cn.Execute("alter TABLE RegisterationInfo ADD RegistrationId  VARCHAR(20); ");
                                cn.Execute("alter TABLE RegisterationInfo ADD NumberOfClients INTEGER; ");
                                // RegistrationId becomes the text form of each row's rowid, so
                                // rowid 1 gives '1'.
                                cn.Execute("update RegisterationInfo set RegistrationId=CAST(rowid as text);");
                                // NumberOfClients comes from SupportType: 1 or 4 give 1, 2 or 5
                                // give 2, and 3 or 6 give 6. Any other SupportType leaves it NULL.
                                cn.Execute("update RegisterationInfo set NumberOfClients=1 where (SupportType=1 or SupportType=4 )");
                                cn.Execute("update RegisterationInfo set NumberOfClients=2 where (SupportType=2 or SupportType=5) ");
                                cn.Execute("update RegisterationInfo set NumberOfClients=6 where (SupportType=3 or SupportType=6)");
                                // IPAddress stays NULL, while Port is set to 9090 on every company
                                // row.
                                cn.Execute("alter TABLE company ADD IPAddress VARCHAR(50); ");
                                cn.Execute("alter TABLE company ADD Port INTEGER; ");
                                cn.Execute("update company set Port=9090");
                                // Print_Copies is set to 1 in every defaults row.
                                cn.Execute("alter TABLE defaults ADD Print_Copies INTEGER;");
                                cn.Execute("update defaults set Print_Copies=1");
                                // is_deleted is added to Items, Item_groups and Unit_type and then
                                // set to 0, so existing rows count as not deleted rather than
                                // NULL.
                                cn.Execute("alter TABLE Items ADD is_deleted BOOLEAN;");
                                cn.Execute("alter TABLE Item_groups ADD is_deleted BOOLEAN;");
                                cn.Execute("alter TABLE Unit_type ADD is_deleted BOOLEAN;");
                                // Unit_type and Item_groups gain audit columns that stay NULL on
                                // existing rows.
                                cn.Execute("alter TABLE Unit_type ADD modifiedBy  INTEGER;");
                                cn.Execute("alter TABLE Unit_type ADD modifiedOn  DATETIME; ");
                                cn.Execute("alter TABLE Item_groups ADD modifiedBy  INTEGER;");
                                cn.Execute("alter TABLE Item_groups ADD modifiedOn  DATETIME; ");
                                cn.Execute("update Items set is_deleted=0;");
                                cn.Execute("update Item_groups set is_deleted=0;");
                                cn.Execute("update Unit_type set is_deleted=0;");
                                // Sets retain_Interval to 25 in every Backup_details row.
                                cn.Execute("update Backup_details set retain_Interval=25;");
                                // IF EXISTS lets these rebuilds run whether or not the old index
                                // is there. Each new index names columns added above, so these
                                // statements must come after those ALTERs.
                                cn.Execute(@"DROP INDEX IF EXISTS [CoverIndex-Items];
                            CREATE INDEX [CoverIndex-Items] ON Items ( name, group_Id, unit, rack_no, barcode, code, Id, packing, category_Id, is_deleted);");
                                cn.Execute(@"DROP INDEX IF EXISTS Item_groups_IX_Item_groups_Name;
                                        CREATE INDEX Item_groups_IX_Item_groups_Name ON Item_groups (  Id,  stock_type,  is_deleted);");
                                cn.Execute(@"DROP INDEX IF EXISTS [indx-Unittype];
                                        CREATE INDEX [indx-Unittype] ON unit_type ( Id, is_deleted);");
                                // Purchase_bill_no must be added before the index below, which
                                // includes it.
                                cn.Execute("alter TABLE Invoice_payment ADD Purchase_bill_no VARCHAR(20); ");

                                // This index covers payments by party, purchase bill number, date
                                // and bill type.
                                cn.Execute("CREATE INDEX Invoice_Payment_Purchase ON Invoice_payment ( party_id,Purchase_bill_no,bill_dt,bill_type); ");

                            }
                        }
                        // Re-reads the Sales_header columns because the earlier snapshot was taken
                        // before this call added fld6 to fld10 and the later header columns.
                        salesHeaderColumns = cn.Query("PRAGMA table_info(Sales_header)");
                        if (salesHeaderColumns != null)
                        {
                            // delivery_charge is the marker for this stage and is added by it. The
                            // stage mostly adds soft-delete and audit columns.
                            if (salesHeaderColumns.Where(s => s.name == "delivery_charge").Count() == 0)
                            {
                                // Pairs a delivery-charge head in defaults with the per-sale
                                // delivery_charge amount on Sales_header.
                                cn.Execute("alter TABLE defaults ADD delivery_charge_heade INTEGER;");
                                cn.Execute("alter TABLE Sales_header ADD delivery_charge NUMERIC;");
                                // salt is added to RegisterationInfo and filled at the end of this
                                // stage.
                                cn.Execute("alter TABLE RegisterationInfo ADD salt VARCHAR(50);");
                                cn.Execute("alter TABLE Brokerage ADD is_deleted BOOLEAN;");
                                // BOM_Header comes from the first stage, so this stage expects
                                // that table to exist.
                                cn.Execute("alter TABLE BOM_Header ADD is_deleted BOOLEAN;");
                                cn.Execute("alter TABLE Heads ADD is_deleted BOOLEAN;");
                                // Only Heads has its new is_deleted set to 0. The other is_deleted
                                // columns added in this stage stay NULL on existing rows.
                                cn.Execute("update Heads set is_deleted=0;");
                                // Interests_parameter gets is_deleted and audit columns, and
                                // Payment_mode and Price_Informations get is_deleted.
                                cn.Execute("alter TABLE Interests_parameter ADD is_deleted BOOLEAN;");
                                cn.Execute("alter TABLE Interests_parameter ADD modifiedBy  INTEGER;");
                                cn.Execute("alter TABLE Interests_parameter ADD modifiedOn  DATETIME;");
                                cn.Execute("alter TABLE Payment_mode ADD is_deleted BOOLEAN;");
                                cn.Execute("alter TABLE Price_Informations ADD is_deleted BOOLEAN;");
                                // sales_quicklink, Tax_Informations and Locations gain audit or
                                // is_deleted columns, left NULL.
                                cn.Execute("alter TABLE sales_quicklink ADD modifiedBy  INTEGER;");
                                cn.Execute("alter TABLE sales_quicklink ADD modifiedOn  DATETIME;");
                                cn.Execute("alter TABLE Tax_Informations ADD is_deleted BOOLEAN;");
                                cn.Execute("alter TABLE Locations ADD modifiedBy  INTEGER;");
                                cn.Execute("alter TABLE Locations ADD modifiedOn  DATETIME;");
                                // Deleted_histroy records deletions by reference number, date,
                                // type and module. It has no key, and its index starts with
                                // Module_type followed by modifiedOn.
                                cn.Execute("CREATE TABLE Deleted_histroy (ref_no VARCHAR (50), ref_date DATETIME, ref_type VARCHAR (20), modifiedOn  DATETIME, Module_type  INTEGER);");
                                cn.Execute("CREATE INDEX Deleted_histroy_Index ON Deleted_histroy (  Module_type ASC, modifiedOn );");
                                // Every RegisterationInfo row gets the same fixed salt value.
                                cn.Execute("update RegisterationInfo set Salt='SALT_PLACEHOLDER';");
                            }
                        }
                        // The marker for the last stage is the barcode column on Item_uom.
                        var itemUomColumns = cn.Query("PRAGMA table_info(Item_uom)");
                        if (itemUomColumns != null)
                        {
                            // When the barcode column is missing, this stage adds it and registers
                            // report Ids 34 and 35.
                            if (itemUomColumns.Where(s => s.name == "barcode").Count() == 0)
                            {
                                // Adds barcode to Item_uom, left NULL on existing rows.
                                cn.Execute("alter TABLE Item_uom ADD barcode VARCHAR(50); ");
                                // Report 34 reuses the name 'Trading Account' from report 27 but
                                // points at a different report file.
                                cn.Execute("INSERT INTO Reports_Info (Id, name, report_type, file, draft_file, is_draft, permission, filename, modifiedBy, modifiedOn) VALUES (34, 'Trading Account', 4, NULL, NULL, NULL, NULL, 'rptTradingAccount.repx', 1, datetime('2018-01-09 10:00:00')); ");
                                cn.Execute("INSERT INTO Reports_Info (Id, name, report_type, file, draft_file, is_draft, permission, filename, modifiedBy, modifiedOn) VALUES (35, 'Credit Note', 4, NULL, NULL, NULL, NULL, 'CreditNote.repx', 1, datetime('2018-01-09 10:00:00')); ");
                            }
                        }
                        //update version details at the last step
                        cn.Execute("update company  set application_vershion = @ver", new { ver });

                        // The commit comes after the version update, so the new version is
                        // recorded only if every stage committed with it.
                        tr.Commit();
                    }
                    catch (Exception ex)
                    {
                        // Rolling back undoes every ALTER, CREATE and data change made in this
                        // call, because SQLite schema changes are part of the transaction.
                        tr.Rollback();
                        _logger.Error(ex);
                        // A bare throw rethrows the original exception with its stack trace, so
                        // the caller sees the statement that failed.
                        throw;
                    }
                }
            }
            // Compaction runs on a separate call after the connection is disposed, once the
            // upgrade has committed.
            DbInstnace.VACUUMdb();
        }
    }

}
