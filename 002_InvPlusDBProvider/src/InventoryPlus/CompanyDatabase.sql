-- The company database as it stood before upgrade 2.5.10; a new company database is this file
-- followed by every MigrateDBInvPlus step in order (2.5.10, 2.7.10, 1.9.0, 2.0.0, 2.1.0).
-- It holds only the tables, columns, indexes and rows that those steps or the queries of
-- SQLHelperInvPlus and RestaurantServiceBL use and that no step adds.

CREATE TABLE company (
    CompanyIdentity      TEXT,
    Period               DATETIME,
    application_vershion TEXT
);

CREATE TABLE defaults (
    Branch_Id                      INTEGER,
    receiptno                      NUMERIC,
    paymentno                      NUMERIC,
    adjno                          NUMERIC,
    purchaseOrderNo                INTEGER,
    stockvalue                     NUMERIC,
    pandlamount                    NUMERIC,
    capitalob                      NUMERIC,
    netamontdecimalround           INTEGER,
    roundamt_head                  INTEGER,
    addother_head                  INTEGER,
    cashaccount_head               INTEGER,
    salesbill_no                   NUMERIC,
    creditbill_no                  NUMERIC,
    vraprint                       INTEGER,
    salesbillprint                 INTEGER,
    vraprintpreview                INTEGER,
    billprintpreview               INTEGER,
    stock_ob                       NUMERIC,
    stock_cb                       NUMERIC,
    show_stock_warning             INTEGER,
    barcode_enabled                INTEGER,
    bill_printer_name              TEXT,
    voucher_printer_name           TEXT,
    enable_MRP                     INTEGER,
    free_as_discount               INTEGER
);

CREATE TABLE Users (
    Id           INTEGER PRIMARY KEY AUTOINCREMENT,
    Username     TEXT,
    Password     TEXT,
    LocalCulture TEXT,
    is_deleted   INTEGER
);

CREATE TABLE Backup_details (
    Id INTEGER PRIMARY KEY AUTOINCREMENT
);

CREATE TABLE SMS_Settings (
    serverURL1 TEXT
);

CREATE TABLE SystemParameter (
    SystemParameterID    INTEGER PRIMARY KEY,
    Code                 TEXT,
    Name                 TEXT,
    Value                TEXT,
    Description          TEXT,
    AllowApplicationEdit TEXT,
    UsedInModule         TEXT,
    SortOrder            INTEGER,
    modifiedBy           INTEGER,
    Branch_Id            INTEGER
);

CREATE TABLE Reports_Info (
    Id          INTEGER PRIMARY KEY,
    name        TEXT,
    report_type INTEGER,
    file        BLOB,
    draft_file  BLOB,
    is_draft    INTEGER,
    permission  TEXT,
    filename    TEXT,
    modifiedBy  INTEGER,
    modifiedOn  DATETIME
);

CREATE TABLE FieldList (
    FieldID          INTEGER PRIMARY KEY,
    FieldTypeID      INTEGER,
    FieldName        TEXT,
    SourceTable      TEXT,
    DisplayFieldName TEXT,
    createdBy        INTEGER,
    createdOn        DATETIME,
    modifiedBy       INTEGER,
    modifiedOn       DATETIME,
    IsActive         INTEGER,
    Description      TEXT,
    FieldDataType    TEXT,
    is_deleted       INTEGER
);

CREATE TABLE FileTemplateDetails (
    FileTemplateID    INTEGER,
    FieldID           INTEGER,
    Seq               INTEGER,
    IsMandatory       INTEGER,
    IsActive          INTEGER,
    ColumnDisplayName TEXT,
    createdBy         INTEGER,
    createdOn         DATETIME,
    modifiedBy        INTEGER,
    modifiedOn        DATETIME
);

CREATE TABLE Label_Info (
    Screen_Name  TEXT,
    Lable_Name   TEXT,
    Label_Value  TEXT,
    Edited_Value TEXT,
    Description  TEXT,
    modifiedBy   INTEGER,
    modifiedOn   DATETIME
);

CREATE TABLE Heads_groups (
    Id         INTEGER PRIMARY KEY,
    Group_Name TEXT,
    PRNT_GRP   TEXT,
    BS_GROUP   TEXT
);

CREATE TABLE Heads (
    Head_Id          INTEGER PRIMARY KEY AUTOINCREMENT,
    name             TEXT,
    Group_Id         INTEGER,
    ob               NUMERIC,
    obtype           TEXT,
    GSTin_no         TEXT,
    state            TEXT,
    interstate_party INTEGER,
    credit_period    INTEGER,
    createdBy        INTEGER,
    createdOn        DATETIME,
    modifiedBy       INTEGER,
    modifiedOn       DATETIME
);

CREATE TABLE cashbook (
    Branch_Id  INTEGER,
    date       DATETIME,
    Head_Id    INTEGER,
    particular TEXT,
    debit      NUMERIC,
    credit     NUMERIC,
    vrano      TEXT,
    vratype    TEXT,
    createdBy  INTEGER,
    createdOn  DATETIME,
    modifiedBy INTEGER,
    modifiedOn DATETIME
);

CREATE TABLE Interests (
    Id INTEGER PRIMARY KEY AUTOINCREMENT
);

CREATE TABLE Interests_parameter (
    Id INTEGER PRIMARY KEY AUTOINCREMENT
);

CREATE TABLE Invoice_payment (
    Branch_Id     INTEGER,
    party_id      INTEGER,
    bill_no       TEXT,
    bill_dt       DATETIME,
    bill_type     TEXT,
    amount        NUMERIC,
    vra_no        TEXT,
    credit_period INTEGER
);

CREATE TABLE Payment_mode (
    id          INTEGER PRIMARY KEY AUTOINCREMENT,
    description TEXT,
    ledger_id   INTEGER
);

CREATE TABLE Price_Informations (
    Id INTEGER PRIMARY KEY AUTOINCREMENT
);

CREATE TABLE Tax_Informations (
    Id                INTEGER PRIMARY KEY AUTOINCREMENT,
    tax_head_Id       INTEGER,
    sec_tax_head_Id   INTEGER,
    inter_tax_head_Id INTEGER
);

CREATE TABLE unit_type (
    type         TEXT,
    decimal_part REAL
);
CREATE INDEX [indx-Unittype] ON unit_type (type);

CREATE TABLE Item_groups (
    Id                     INTEGER PRIMARY KEY,
    group_name             TEXT,
    classification         TEXT,
    under                  INTEGER,
    sales_Head_Id          INTEGER,
    SalesReturn_Head_Id    INTEGER,
    purchase_Head_Id       INTEGER,
    purchaseReturn_Head_Id INTEGER,
    stock_type             INTEGER
);
CREATE INDEX Item_groups_IX_Item_groups_Name ON Item_groups (group_name);

CREATE TABLE Items (
    Id                       INTEGER PRIMARY KEY AUTOINCREMENT,
    name                     TEXT,
    alias                    TEXT,
    gpname                   TEXT,
    -- the unit name until 2.5.10 turns it into unit_type.Id
    unit                     INTEGER,
    mrp                      NUMERIC,
    vat_head_Id              INTEGER,
    rack_no                  TEXT,
    barcode                  TEXT,
    hsn_Code                 TEXT,
    reorder_level            NUMERIC,
    max_level                NUMERIC,
    purchase_unit            INTEGER,
    sales_unit               INTEGER,
    avg_wt                   NUMERIC,
    stock_value              NUMERIC,
    default_Loc_Id           INTEGER,
    last_purchased_vendor_Id INTEGER,
    mfgBy                    TEXT,
    splFld5                  TEXT,
    modifiedBy               INTEGER,
    modifiedOn               DATETIME
);
CREATE INDEX [item-gpname] ON Items (gpname);
CREATE INDEX [CoverIndex-Items] ON Items (name, alias, gpname, unit, vat_head_Id, rack_no, barcode);

CREATE TABLE Item_rates (
    item_Id          INTEGER,
    price_Id         INTEGER,
    rate             NUMERIC,
    tax_Id           INTEGER,
    is_tax_inclusive INTEGER
);

CREATE TABLE Item_uom (
    item_Id INTEGER
);

CREATE TABLE sales_quicklink (
    Id INTEGER PRIMARY KEY AUTOINCREMENT
);

CREATE TABLE Purchase_header (
    Branch_Id  INTEGER,
    Head_Id    INTEGER,
    bill_no    TEXT,
    bill_dt    DATETIME,
    type       TEXT,
    ref_no     TEXT,
    net_amount NUMERIC,
    cash       NUMERIC
);

CREATE TABLE Purchase_invoice (
    Id                 INTEGER,
    Branch_Id          INTEGER,
    Head_Id            INTEGER,
    Item_Id            INTEGER,
    bill_no            TEXT,
    bill_dt            DATETIME,
    type               TEXT,
    mrp                NUMERIC,
    lc                 NUMERIC,
    rate               NUMERIC,
    qty                NUMERIC,
    batch_no           TEXT,
    batch_dt           DATETIME,
    expire_dt          DATETIME,
    Unique_Batch_ID    TEXT,
    vat_per            NUMERIC,
    vat_amt            NUMERIC,
    sec_tax_per        NUMERIC,
    sec_tax_amt        NUMERIC,
    compound_tax       INTEGER,
    inter_tax_per      NUMERIC,
    inter_tax_amt      NUMERIC,
    inter_compound_tax INTEGER,
    tax_included       INTEGER,
    PO_Invoice_Id      INTEGER,
    modifiedOn         DATETIME
);
CREATE INDEX Purchase_invoice_IX_Purchase_invoice_Batch ON Purchase_invoice (mrp, batch_no, batch_dt, Item_Id, qty, rate);

CREATE TABLE PO_header (
    Id INTEGER PRIMARY KEY AUTOINCREMENT
);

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
    compound_tax            INTEGER,
    inter_tax_per           NUMERIC,
    inter_tax_amt           NUMERIC,
    inter_compound_tax      INTEGER,
    additional_tax_per      NUMERIC,
    additional_tax_amt      NUMERIC,
    additional_tax_qty_rate NUMERIC,
    additional_tax_qty_amt  NUMERIC,
    amount                  NUMERIC,
    tax_included            INTEGER,
    fld1                    TEXT,
    fld2                    TEXT,
    fld3                    TEXT,
    fld4                    TEXT,
    fld5                    TEXT,
    modifiedOn              DATETIME,
    Purchase_Invoice_Id     INTEGER
);

CREATE TABLE Sales_header (
    Branch_Id      INTEGER,
    Head_Id        INTEGER,
    bill_no        INTEGER,
    bill_dt        DATETIME,
    type           TEXT,
    ref_no         TEXT,
    net_amount     NUMERIC,
    bank_other_amt NUMERIC,
    rounded_amt    NUMERIC,
    modifiedBy     INTEGER,
    modifiedOn     DATETIME
);

CREATE TABLE Sales_invoice (
    Branch_Id       INTEGER,
    Item_Id         INTEGER,
    bill_no         INTEGER,
    bill_dt         DATETIME,
    type            TEXT,
    mrp             NUMERIC,
    lc              NUMERIC,
    rate            NUMERIC,
    qty             NUMERIC,
    discount        NUMERIC,
    batch_no        TEXT,
    batch_dt        DATETIME,
    expire_dt       DATETIME,
    Unique_Batch_ID TEXT,
    vat_per         NUMERIC,
    vat_amt         NUMERIC,
    sec_tax_per     NUMERIC,
    sec_tax_amt     NUMERIC,
    inter_tax_per   NUMERIC,
    inter_tax_amt   NUMERIC,
    totalAmount     NUMERIC,
    old_bill_no     INTEGER,
    old_bill_dt     DATETIME
);
CREATE INDEX Sales_invoice_IX_Sales_Invoice_Item ON Sales_invoice (Item_Id, mrp, qty, type, batch_no, batch_dt, rate);

CREATE TABLE Sales_payment (
    Branch_Id       INTEGER,
    bill_no         INTEGER,
    bill_dt         DATETIME,
    type            TEXT,
    payment_mode_id INTEGER,
    ledger_Id       INTEGER,
    amount_received NUMERIC,
    amount_returned NUMERIC
);
CREATE INDEX coverindexSales_payment_mode ON Sales_payment (bill_no, bill_dt, type, payment_mode_id, Branch_Id);

CREATE TABLE Sales_Address (
    Branch_Id           INTEGER,
    bill_no             INTEGER,
    bill_dt             DATETIME,
    type                TEXT,
    Head_Id             INTEGER,
    Name                TEXT,
    Address1            TEXT,
    Address2            TEXT,
    city                TEXT,
    state               TEXT,
    country             TEXT,
    zipcode             TEXT,
    phone               TEXT,
    Email               TEXT,
    interstate_party    INTEGER,
    fld1                TEXT,
    fld2                TEXT,
    fld3                TEXT,
    fld4                TEXT,
    fld5                TEXT,
    ship_to_name        TEXT,
    ship_to_address1    TEXT,
    ship_to_address2    TEXT,
    ship_to_city        TEXT,
    ship_to_state       TEXT,
    ship_to_country     TEXT,
    ship_to_zipcode     TEXT,
    ship_to_phone       TEXT,
    GSTin_no            TEXT,
    shipto_address_same INTEGER
);

-- Seed rows.
INSERT INTO company (CompanyIdentity, Period, application_vershion) VALUES (NULL, '2020-04-01 00:00:00', '0.0.1');

INSERT INTO defaults (Branch_Id, receiptno, paymentno, adjno, purchaseOrderNo, salesbill_no, creditbill_no, cashaccount_head)
VALUES (1, 1, 1, 1, 1, 1, 1, 1);

INSERT INTO unit_type (type, decimal_part) VALUES ('Nos', 0);

-- Group ids the code names: 4, 13, 14 (1.9.0 sets them to P; 4 is the parent of its group 45),
-- 18, 20, 31, 43 (RestaurantServiceBL's customer groups; 20 also holds the cash ledger).
INSERT INTO Heads_groups (Id, Group_Name, PRNT_GRP, BS_GROUP) VALUES
    (4,  'Expenses (Indirect)', 'Primary', 'B'),
    (13, 'Purchase Accounts',   'Primary', 'B'),
    (14, 'Sales Accounts',      'Primary', 'B'),
    (18, 'Sundry Debtors',      'Primary', 'B'),
    (20, 'Cash-in-hand',        'Primary', 'B'),
    (31, 'Sundry Creditors',    'Primary', 'B'),
    (43, 'Customers',           'Primary', 'B');

-- Heads the steps point at: 1 (bills of head 0 move to it), 2 and 3 (the Primary item
-- group's purchase and sales heads), 5 (defaults.expense_head).
INSERT INTO Heads (Head_Id, name, Group_Id, createdBy, modifiedBy) VALUES
    (1, 'Cash',     20, 1, 1),
    (2, 'Purchase', 13, 1, 1),
    (3, 'Sales',    14, 1, 1),
    (5, 'Discount', 4,  1, 1);
