/*
 * Exercises the SQL helper of the inventory provider against a company database built by
 * ProviderData.Create, which hands back the path of the database file and, in most tests, a ready
 * helper. Each test first adjusts the seeded rows or the shared GlobalProperty settings, then
 * checks stock, valuation, ledger, tax, bill-wise and item results against fixed figures from that
 * seed. Several tests reload the settings with ProviderData.ReadSettings after inserting defaults
 * rows, so the helper's later queries see them. Some tests run the helper's SQL texts straight
 * through a SQLiteConnection to check that they execute and what they return.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using Business.Data;
using Business.Data.Common;
using Dapper;
using InvPlusDBProvider;
using Xunit;

namespace InventoryPlus.Tests
{
    public class SqlHelperTests
    {
        /// <summary>
        /// Loads one Heads row by id straight from the database file; Single throws unless exactly
        /// one row has that Head_Id.
        /// </summary>
        static Heads Head(string path, long id) => CompanyDatabase.Query<Heads>(path, "select * from Heads where Head_Id=" + id).Single();

        [Fact]
        public void SqlTextsAreBuiltForTheBranchAndRunOnTheDatabase()
        {
            // The helper returned here is not used; a second helper is built for branch 2 so that
            // its SQL texts carry that branch filter.
            ProviderData.Create(out string path);
            var helper = new SQLHelperInvPlus(new DBHelperInvPlus() { DBCompanyNamePath = path }, 2);
            Assert.Contains("Branch_Id in (2)", helper.SQL_Stock_by_QTY);
            // Branch 2 holds no seeded stock, so even the ALL filter gives 0 for item 1.
            Assert.Equal(0, helper.getStockByQty(helper.getItem(1), "ALL"));

            string from = "2020-04-01", to = "2021-03-31";
            // Each SQL text is keyed to the arguments its placeholders take; an empty array marks
            // a text that is run as written.
            var texts = new Dictionary<string, object[]>
            {
                [helper.SQL_Stock_by_QTY] = new object[] { 1, "" },
                [string.Format(helper.SQL_Stock_by_QTY_AllBatch, string.Format(helper.SQL_Stock_by_QTY_Amount, 1, from, to, "CB", ""))] = new object[0],
                [helper.SQL_GetBarcodeByBatchNo] = new object[] { "B1" },
                [helper.getItemByBatchNoCustomField] = new object[] { 2, "B1" },
                [helper.SQL_GetBatchInSalesInvoice] = new object[] { 2 },
                [helper.SQL_GetBatchInTransactions] = new object[] { 2, "S-B1", "" },
                ["select *, " + helper.SQL_ExpireDateIncludeInBatch + " from purchase_Invoice rst"] = new object[] { 2 },
                [helper.SQLTraderTransactionOB] = new object[] { 10, "" },
                [helper.SQLTraderTransaction] = new object[] { 10, from, to, "", "" },
                [helper.SQLTaxPer] = new object[0],
                [helper.SQLTaxReport] = new object[] { from, to },
                [helper.SQLCustomerBillwiseBalance] = new object[] { 10, "'S'", "" },
                [helper.SQLVendorBillwiseBalance] = new object[] { 11, "'P'", "" },
                [helper.SQLGSTHSN] = new object[] { from, to },
                [helper.SQLGSTB2B] = new object[] { from, to, "" },
                [helper.SQLGSTB2C] = new object[] { from, to, "" },
                [helper.SQLGSTCDNR] = new object[] { from, to, "" },
                [helper.AnalyseCustomerReport] = new object[] { "" },
                [helper.AnalyseOrderReport] = new object[] { "" },
                [helper.AnalyseProductReport] = new object[] { "" },
                [helper.GetAllProuctsOnLoad] = new object[0],
                [helper.GetAllProuctsOnLoadBasic] = new object[0],
                [helper.GetAllProuctFieldsOnLoad] = new object[0],
                [helper.GetAllProuctFieldsOnLoadBasic] = new object[0],
            };
            using (var connection = new SQLiteConnection("Data Source=" + path))
            {
                foreach (var text in texts)
                {
                    // Only the lack of an exception is checked; texts with no arguments skip
                    // string.Format, which would still read any braces in them as format items.
                    connection.Query(text.Value.Length == 0 ? text.Key : string.Format(text.Key, text.Value)).ToList();
                }
            }
        }

        [Fact]
        public void StockByQtyTakesTheDefaultLocationAllOrTheCallersFilter()
        {
            var helper = ProviderData.Create(out _);
            Items rice = helper.getItem(1);

            // The three figures agree: 7 at the default location plus the 5 held at location 2
            // make the 12 across all locations.
            Assert.Equal(7, helper.getStockByQty(rice));
            Assert.Equal(12, helper.getStockByQty(rice, "all"));
            Assert.Equal(5, helper.getStockByQty(rice, " and loc_id=2"));
        }

        [Fact]
        public void FreeQuantityCountsOnlyWhenIncludedInStock()
        {
            ProviderData.Create(out string path);
            var dbHelper = new DBHelperInvPlus() { DBCompanyNamePath = path };
            // These flags live on a shared singleton, and a new helper is built after each change
            // so that each assertion runs under the flag values set just before it.
            GlobalProperty.Instance.DefaultSettings.enable_free_qty = true;
            Assert.Equal(12, new SQLHelperInvPlus(dbHelper, 1).getStockByQty(new Items() { Id = 1 }, "ALL"));

            GlobalProperty.Instance.DefaultSettings.free_qty_include_in_stock = true;
            // Turning on free_qty_include_in_stock raises the stock from 12 to 14, so item 1
            // carries 2 free units that count only with both flags on.
            Assert.Equal(14, new SQLHelperInvPlus(dbHelper, 1).getStockByQty(new Items() { Id = 1 }, "ALL"));
        }

        [Fact]
        public void StockByBatchLeavesOutWhatTheBillAlreadyHolds()
        {
            var helper = ProviderData.Create(out _);
            Items syrup = helper.getItem(2);
            // A new bill line already holds 2 units of batch S-B1, so the stock offered for B1 is
            // 6 in store less these 2, giving 4.
            var onBill = new List<Sales_Ledger>() { new Sales_Ledger() { IsNewEntry = true, Item_Id = 2, Unique_Batch_ID = "S-B1", uom = 1, mrp = 30, qty = 2 } };

            var lines = helper.getStockByBatch(syrup, onBill, "", "", "", "ALL").ToDictionary(s => s.batch_no);

            Assert.Equal(4, lines["B1"].qty);
            Assert.Equal(28, lines["B1"].selling_rate);
            Assert.Equal(5, lines["B2"].qty);
            Assert.Equal(30, lines["B2"].selling_rate);
            Assert.Equal("P3", lines["B2"].purchase_BillNo);
        }

        [Fact]
        public void BatchLookupsFindSalesBatchesItemsAndTheirFields()
        {
            var helper = ProviderData.Create(out _);

            var sold = helper.getBatchInSalesInvoice(helper.getItem(2)).Single();
            // The sold batch B1 comes back with its quantity, rate and MRP as one tuple so a
            // single assertion covers them all.
            Assert.Equal(("B1", 4m, 28m, 30m), (sold.batch_no, sold.qty, sold.rate, sold.mrp.Value));
            Assert.Equal(2, helper.getItemByBatchNo("B2"));
            // A batch number found on no row gives null instead of an item id.
            Assert.Null(helper.getItemByBatchNo("none"));
            // The custom fields come back as a dynamic row, read here by its column name fld1.
            Assert.Equal("cold", ((dynamic)helper.getItemByBatchNoCustomFields(2, "B1")).fld1);
        }

        [Theory]
        [InlineData(StockValuationType.Fifo, 476)]
        [InlineData(StockValuationType.Lifo, 470)]
        [InlineData(StockValuationType.Average, 471.96)]
        [InlineData(StockValuationType.Standard, 480)]
        public void StockValueByItemValuesTheClosingStockByTheValuationType(StockValuationType valuation, decimal closingValue)
        {
            var helper = ProviderData.Create(out _);
            // The valuation type is read from the shared system parameters, so it is set before
            // the valuation call; each InlineData row gives the closing value that type must
            // produce.
            GlobalProperty.Instance.SystemParameter.Single(s => s.SystemParameterID == (int)SystemParameters.StockValuationType).Value = ((int)valuation).ToString();

            var stock = helper.getStockValueByItem(helper.getItem(1), GlobalProperty.Instance.FyearStart, GlobalProperty.Instance.FyearEnd).Single();

            // The quantities do not change with the valuation type: 5 opening plus 10 purchased
            // less 3 sold leaves 12 at close.
            Assert.Equal((5m, 10m, 3m, 12m), (stock.qty_OB.Value, stock.qty_Purchase.Value, stock.qty_Sales.Value, stock.Net_qty_CB.Value));
            // Only the closing amount differs by type; Standard gives 480, which is 12 units at 40
            // each.
            Assert.Equal(closingValue, stock.amount_CB);
        }

        [Fact]
        public void StockValueOfABatchItemAddsUpEachBatchAtItsCost()
        {
            var helper = ProviderData.Create(out _);

            var stock = helper.getStockValueByItem(helper.getItem(2), GlobalProperty.Instance.FyearStart, GlobalProperty.Instance.FyearEnd).Single();

            // A batch item is valued batch by batch: S-B1 holds 6 units worth 120 and S-B2 holds 5
            // worth 110.
            Assert.Equal(new[] { ("S-B1", 6m, 120m), ("S-B2", 5m, 110m) }, stock.BatchWiseStock.Select(s => (s.Unique_Batch_ID, s.Net_qty_CB.Value, s.amount_CB.Value)));
            // The item totals are the sums of its batches: 6 + 5 = 11 units and 120 + 110 = 230.
            Assert.Equal((11m, 230m), (stock.Net_qty_CB.Value, stock.amount_CB.Value));
        }

        [Fact]
        public void AverageValuesTheOpeningStockOfARangeFromMidYear()
        {
            var helper = ProviderData.Create(out _);
            GlobalProperty.Instance.SystemParameter.Single(s => s.SystemParameterID == (int)SystemParameters.StockValuationType).Value = ((int)StockValuationType.Average).ToString();

            // Starting the range on 15 April instead of the year start makes the opening stock
            // come from movements before that date, here 5 units valued at 190.
            var stock = helper.getStockValueByItem(helper.getItem(1), new DateTime(2020, 4, 15), GlobalProperty.Instance.FyearEnd).Single();

            Assert.Equal((5m, 190m), (stock.qty_OB.Value, stock.amount_OB.Value));
        }

        [Fact]
        public void LedgerBalanceNetsAPartysDebitsAndCredits()
        {
            var helper = ProviderData.Create(out string path);

            var balance = helper.getLedgerBalance(Head(path, 10));

            // Party head 10 nets to a debit of 200, the same figure its transaction list closes on
            // in the ledger-transaction tests.
            Assert.Equal((200m, 0m), (balance.debit.Value, balance.credit.Value));
        }

        [Fact]
        public void LedgerBalanceOfTheCashHeadHoldsTheCashReceived()
        {
            var helper = ProviderData.Create(out string path);

            var balance = helper.getLedgerBalance(Head(path, 1));

            // The cash head's debit of 65 matches the 65 by which party head 10 falls on its
            // second sales line.
            Assert.Equal((65m, 0m), (balance.debit.Value, balance.credit.Value));
        }

        [Fact]
        public void LedgerBalanceOfTheCashHeadTakesItsBranchsJournalsAsStored()
        {
            var helper = ProviderData.Create(out string path);
            // A branch-2 defaults row is added so branch 2 exists in the settings, and a journal
            // is stored for each branch against the cash head.
            CompanyDatabase.Execute(path, @"insert into defaults (Branch_Id, receiptno) values (2, 1);
insert into cashbook (Branch_Id, date, Head_Id, particular, debit, credit, vrano, vratype) values (1, '2020-05-10', 1, 'Contra', 30, 0, 'J1', 'J'), (2, '2020-05-10', 1, 'Contra', 500, 0, 'J2', 'J')");
            ProviderData.ReadSettings(new DBHelperInvPlus() { DBCompanyNamePath = path });

            var balance = helper.getLedgerBalance(Head(path, 1));

            // The result is 65 less the branch-1 journal's 30, and the 500 stored for branch 2
            // leaves it unchanged.
            Assert.Equal((35m, 0m), (balance.debit.Value, balance.credit.Value));
        }

        [Fact]
        public void LedgerTransactionsRunTheBalanceWithTheirLabels()
        {
            var helper = ProviderData.Create(out string path);

            var lines = helper.getLedgerTransactions(Head(path, 10), GlobalProperty.Instance.FyearStart, GlobalProperty.Instance.FyearEnd);

            // The list opens with an OB line labelled Opening Balance, followed by the two sales
            // lines.
            Assert.Equal(new[] { LocalResources.LabelResources.OB, LocalResources.LabelResources.Sales, LocalResources.LabelResources.Sales }, lines.Select(s => s.transactionType));
            Assert.Equal(LocalResources.LabelResources.Opening_Balance, lines[0].particular);
            // The running balance goes 100, then +165 to 265, then −65 to 200, the closing debit
            // seen above.
            Assert.Equal(new decimal?[] { 100, 265, 200 }, lines.Select(s => s.balance));
        }

        [Fact]
        public void LedgerTransactionsFromMidYearOpenWithEverythingBefore()
        {
            var helper = ProviderData.Create(out string path);
            // A credit of 40 on 10 May falls before the range used below, so it has to appear in
            // the opening line.
            CompanyDatabase.Execute(path, "insert into cashbook (Branch_Id, date, Head_Id, particular, debit, credit, vrano, vratype) values (1, '2020-05-10', 10, 'Adjust', 0, 40, 'J1', 'J')");

            var lines = helper.getLedgerTransactions(Head(path, 10), new DateTime(2020, 6, 1), GlobalProperty.Instance.FyearEnd);

            // The opening line is dated at the range start, not at the date of the movements it
            // sums.
            Assert.Equal(new DateTime(2020, 6, 1), lines[0].date);
            Assert.Equal((100m, 40m), (lines[0].debit.Value, lines[0].credit.Value));
            // With the opening debit of 100 and credit of 40, every balance sits 40 below the
            // full-year run of 100, 265 and 200.
            Assert.Equal(new decimal?[] { 60, 225, 160 }, lines.Select(s => s.balance));
        }

        [Fact]
        public void LedgerTransactionsOfTheCashHeadFromMidYearTakeJournalsAsStored()
        {
            var helper = ProviderData.Create(out string path);
            CompanyDatabase.Execute(path, "insert into cashbook (Branch_Id, date, Head_Id, particular, debit, credit, vrano, vratype) values (1, '2020-05-10', 1, 'Contra', 30, 0, 'J1', 'J')");

            var lines = helper.getLedgerTransactions(Head(path, 1), new DateTime(2020, 6, 1), GlobalProperty.Instance.FyearEnd);

            // The 30 journal from before the range opens the cash head at −30, and the 65 received
            // then brings it to 35.
            Assert.Equal(new decimal?[] { -30, 35 }, lines.Select(s => s.balance));
        }

        [Fact]
        public void LedgerTransactionsFromMidYearOpenWithTheSpecialExtractOfAHeadWithNoOpeningRow()
        {
            var helper = ProviderData.Create(out string path);
            // With every cashbook row of head 3 removed, its balance can only come from the
            // special ledger extract.
            CompanyDatabase.Execute(path, "delete from cashbook where Head_Id=3");

            var lines = helper.getLedgerTransactions(Head(path, 3), new DateTime(2020, 6, 2), GlobalProperty.Instance.FyearEnd);

            // The extract's credit of 165 falls before 2 June and opens the run at −165; the later
            // 112 takes it to −277.
            Assert.Equal(new decimal?[] { -165, -277 }, lines.Select(s => s.balance));
        }

        [Fact]
        public void SpecialLedgerOfTheSalesHeadCreditsEachBill()
        {
            var helper = ProviderData.Create(out string path);

            // An ordinary party head gets an empty special ledger string.
            Assert.Equal("", helper.getSpecialLedgerString(Head(path, 10)));
            var lines = helper.getSpecialLedgerExtract(Head(path, 3), GlobalProperty.Instance.FyearStart, GlobalProperty.Instance.FyearEnd);

            // Head 3 is credited with one amount per bill, 165 and 112, which sum to the 277
            // credit shown by its ledger balance.
            Assert.Equal(new decimal?[] { 165, 112 }, lines.Select(s => s.credit));
            Assert.Equal((0m, 277m), (helper.getLedgerBalance(Head(path, 3)).debit.Value, helper.getLedgerBalance(Head(path, 3)).credit.Value));
        }

        [Fact]
        public void SpecialLedgersOfChargeAndRoundingHeadsCountEachBillOnce()
        {
            var helper = ProviderData.Create(out string path);
            // The two new heads are set as the other-charges and rounding heads both in the
            // existing defaults row and in a new branch-2 row, and bill 1 is given a charge of 5
            // and a rounding of 0.4.
            CompanyDatabase.Execute(path, @"insert into Heads (Head_Id, name, Group_Id, is_deleted) values (6, 'Charges', 15, 0), (7, 'Round Off', 16, 0);
update defaults set addother_head=6, roundamt_head=7;
insert into defaults (Branch_Id, receiptno, addother_head, roundamt_head) values (2, 1, 6, 7);
update Sales_header set bank_other_amt=5, rounded_amt=0.4 where bill_no=1;");
            ProviderData.ReadSettings(new DBHelperInvPlus() { DBCompanyNamePath = path });

            // One line of 5 is expected even though two defaults rows now name these heads, so a
            // bill must not be counted once for each row.
            Assert.Equal(new decimal?[] { 5 }, helper.getSpecialLedgerExtract(Head(path, 6), GlobalProperty.Instance.FyearStart, GlobalProperty.Instance.FyearEnd).Select(s => s.credit));
            Assert.Equal(new decimal?[] { 0.4m }, helper.getSpecialLedgerExtract(Head(path, 7), GlobalProperty.Instance.FyearStart, GlobalProperty.Instance.FyearEnd).Select(s => s.credit));
        }

        [Fact]
        public void TaxReportListsTaxLinesWithTheAddressName()
        {
            var helper = ProviderData.Create(out string path);
            // Marking P1 as tax-included makes the report split its 400 into 380 before tax plus
            // 20 of tax at 5 %.
            CompanyDatabase.Execute(path, "update purchase_invoice set tax_included=1 where bill_no='P1'");

            var lines = helper.getTaxReports(GlobalProperty.Instance.FyearStart, GlobalProperty.Instance.FyearEnd);

            var purchase = lines.Single(s => s.type == "P");
            Assert.Equal(("P1", 5m, 20m, "Mills"), (purchase.bill_no, purchase.primary_tax_per, purchase.primary_tax_amt, purchase.party));
            Assert.Equal((400m, 380m), (purchase.amount, purchase.tax_before_amount));
            // The two sales bills show their party names in different forms.
            Assert.Equal("Asha - Cash", lines.Single(s => s.type == "S" && s.bill_no == "2").party);
            Assert.Equal("Ravi", lines.Single(s => s.type == "S" && s.bill_no == "1").party);
        }

        [Fact]
        public void SalesReportsKeepToTheBranchAndSumEachLinesDiscount()
        {
            var helper = ProviderData.Create(out string path);
            // A branch-2 bill numbered 1 is added with 50; a second line of 1 unit with a discount
            // of 2 is added to branch-1 bill 2, and its 4-unit line gets a discount of 1.
            CompanyDatabase.Execute(path, @"insert into Sales_header (Branch_Id, Head_Id, bill_no, bill_dt, type, net_amount) values (2, 1, 1, '2020-06-01', 'S', 50);
insert into sales_invoice (Branch_Id, Item_Id, bill_no, bill_dt, Loc_Id, type, qty, rate, discount, totalAmount, uom, vat_per, vat_amt) values
 (2, 1, 1, '2020-06-01', 1, 'S', 1, 50, 0, 50, 1, 0, 0), (1, 2, 2, '2020-06-02', 1, 'S', 1, 28, 2, 26, 1, 0, 0);
update sales_invoice set discount=1 where Branch_Id=1 and bill_no=2 and qty=4;");
            string from = "2020-04-01", to = "2021-03-31";

            using (var connection = new SQLiteConnection("Data Source=" + path))
            {
                // Bill 1 stays at 165, so the branch-2 bill with the same number adds nothing to
                // the branch-1 report.
                Assert.Equal(165, connection.Query(string.Format(helper.SQLGSTB2C, from, to, "")).Single(s => s.bill_no == "1").totalAmount);
                var orders = connection.Query(string.Format(helper.AnalyseOrderReport, "")).ToDictionary(s => (long)s.OrderID);
                // The expected discount of 6 for order 2 matches 4 × 1 plus 1 × 2.
                Assert.Equal((3.0, 6.0), ((double)orders[1].Quantity, (double)orders[2].Discount));
            }
        }

        [Fact]
        public void BillWiseBalancesTakeTheCreditPeriod()
        {
            var helper = ProviderData.Create(out string path);

            var customer = helper.getCustomerTranBalance(Head(path, 10), "'S'", "").Single();
            // Customer bill 1 of 165 still owes 100 after the 65 received, and it carries a 30-day
            // credit period.
            Assert.Equal(("1", 165m, 100m, 30, 10), (customer.bill_no, customer.amount.Value, customer.balance.Value, customer.credit_period.Value, customer.credit_days));
            // The due date is 1 July, 30 days after a bill date of 1 June.
            Assert.Equal(new DateTime(2020, 7, 1), customer.due_date);

            var vendor = helper.getVendorTranBalance(Head(path, 11), "'P'", "").Single();
            Assert.Equal(("P1", 420m, 420m, 15), (vendor.Purchase_bill_no, vendor.amount.Value, vendor.balance.Value, vendor.credit_period.Value));
            // Vendor bill P1 is due on 16 May, 15 days after a bill date of 1 May.
            Assert.Equal(new DateTime(2020, 5, 16), vendor.due_date);
        }

        [Fact]
        public void ItemsComeWithTheirRatesAndStockType()
        {
            var helper = ProviderData.Create(out _);

            Items rice = helper.getItem(1);
            Assert.Equal(("Rice", 55m, 1), (rice.name, rice.itemRates.Single().rate.Value, rice.stock_type));
            // Asking for rate 2 of rice still gives 55, the one rate it holds.
            Assert.Equal(55, helper.getItemRate(rice, 2).rate);
            // The ids are sorted first because the order in which GetItemByIds returns items is
            // not relied on.
            Assert.Equal(new[] { 1, 2 }, helper.GetItemByIds(new long[] { 1, 2 }).OrderBy(s => s.Id).Select(s => s.stock_type));
        }

        [Fact]
        public void FinancialYearFileMustBeTheNeighbouringYear()
        {
            var helper = ProviderData.Create(out string path);
            // A second schema file is created beside the company database and its Period is set to
            // 1 April 2019.
            string lastYear = CompanyDatabase.NewSchemaFile("last-year.ims", Path.GetDirectoryName(path));
            CompanyDatabase.Execute(lastYear, "update company set Period='2019-04-01 00:00:00'");

            Assert.True(helper.CheckValidFinancialYearFileSelected(lastYear, false));
            // The same file passes when the last argument is false and fails when it is true.
            Assert.False(helper.CheckValidFinancialYearFileSelected(lastYear, true));
        }
    }
}
