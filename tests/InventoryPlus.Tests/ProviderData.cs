using System.Data.SQLite;
using Business.Data.Common;
using InvPlusDBProvider;

namespace InventoryPlus.Tests
{
    /// <summary>
    /// An upgraded company database (financial year 2020-04-01 to 2021-03-31, branch 1) holding:
    /// item 1 Rice (no batches, base unit 1, location 1): opening 5 at 38 in location 2, purchase
    /// P1 of 10 (+2 free) at 40 in location 1, sale 1 of 3; item 2 Syrup (batches): B1 10 at 20,
    /// B2 5 at 22, 4 of B1 sold. Ravi (head 10): opening debit 100, sale 1 of 165, 65 received in
    /// cash (head 1). Settings are filled as the caller does it.
    /// </summary>
    static class ProviderData
    {
        public static SQLHelperInvPlus Create(out string path)
        {
            path = CompanyDatabase.NewUpgradedFile();
            CompanyDatabase.Execute(path, @"
insert into Item_groups (Id, group_name, stock_type) values (2, 'Pharma', 2);
insert into Items (Id, name, packing, group_Id, unit, default_Loc_Id, lc, mrp, uom_selling_rate, is_deleted) values
 (1, 'Rice', '1kg', 1, 1, 1, 40, 60, 500, 0), (2, 'Syrup', '100ml', 2, 1, 1, 20, 30, null, 0);
insert into Item_rates (item_Id, price_Id, rate) values (1, 1, 55), (2, 1, 28);
insert into purchase_invoice (Branch_Id, Item_Id, Head_Id, bill_no, bill_dt, Loc_Id, type, qty, qty_free, lc, mrp, selling_rate, uom, Unique_Batch_ID, batch_no, fld1, vat_per, vat_amt, amount) values
 (1, 1, 0, 'OB', '2020-04-01', 2, 'O', 5, 0, 38, 60, 55, 1, '', '', null, 0, 0, 190),
 (1, 1, 11, 'P1', '2020-05-01', 1, 'P', 10, 2, 40, 60, 55, 1, '', '', null, 5, 20, 400),
 (1, 2, 11, 'P2', '2020-05-02', 1, 'P', 10, 0, 20, 30, 28, 1, 'S-B1', 'B1', 'cold', 0, 0, 200),
 (1, 2, 11, 'P3', '2020-05-03', 1, 'P', 5, 0, 22, 32, 30, 1, 'S-B2', 'B2', null, 0, 0, 110);
insert into Purchase_header (Branch_Id, Head_Id, bill_no, bill_dt, type, net_amount, cash) values (1, 11, 'P1', '2020-05-01', 'P', 420, 0);
insert into sales_invoice (Branch_Id, Item_Id, bill_no, bill_dt, Loc_Id, type, qty, rate, totalAmount, lc, mrp, uom, Unique_Batch_ID, batch_no, vat_per, vat_amt) values
 (1, 1, 1, '2020-06-01', 1, 'S', 3, 55, 165, 40, 60, 1, '', '', 0, 0),
 (1, 2, 2, '2020-06-02', 1, 'S', 4, 28, 112, 20, 30, 1, 'S-B1', 'B1', 0, 0);
insert into Heads (Head_Id, name, Group_Id, is_deleted, credit_period) values (10, 'Ravi', 18, 0, 30), (11, 'Mills', 31, 0, 0);
insert into cashbook (Branch_Id, date, Head_Id, debit, credit, vrano, vratype) values (1, '2020-04-01', 10, 100, 0, '', 'OB');
insert into Sales_header (Branch_Id, Head_Id, bill_no, bill_dt, type, net_amount) values (1, 10, 1, '2020-06-01', 'S', 165), (1, 1, 2, '2020-06-02', 'S', 112);
insert into Payment_mode (id, description, ledger_id) values (1, 'Cash', 1);
insert into Sales_payment (Branch_Id, bill_no, bill_dt, type, payment_mode_id, ledger_Id, amount_received, amount_returned, Head_Id) values (1, 1, '2020-06-01', 'S', 1, 1, 65, 0, 10);
insert into Invoice_payment (Branch_Id, party_id, bill_no, bill_dt, bill_type, amount, vra_no, credit_period) values
 (1, 10, '1', '2020-06-01', 'S', 165, '', 0), (1, 10, '1', '2020-06-01', 'S', 65, 'R1', 0);
insert into Invoice_payment (Branch_Id, party_id, Purchase_bill_no, bill_dt, bill_type, amount, vra_no, credit_period) values
 (1, 11, 'P1', '2020-05-01', 'P', -420, '', 15);
insert into Sales_Address (Branch_Id, bill_no, bill_dt, type, Name) values (1, 2, '2020-06-02', 'S', 'Asha');");
            var dbHelper = new DBHelperInvPlus() { DBCompanyNamePath = path };
            ReadSettings(dbHelper);
            return new SQLHelperInvPlus(dbHelper, 1);
        }

        /// <summary>
        /// Fills the settings as the caller does, and again after the branches' defaults change.
        /// </summary>
        public static void ReadSettings(DBHelperInvPlus dbHelper)
        {
            using (var connection = new SQLiteConnection(dbHelper.ConnectionString))
            {
                ProviderExample.Program.FillGlobalProperty(connection, 1);
            }
            GlobalProperty.Instance.LoginDate = new System.DateTime(2020, 6, 11);
        }
    }
}
