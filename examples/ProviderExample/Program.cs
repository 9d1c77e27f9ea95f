// Library example: does the caller's part for SQLHelperInvPlus on a company database and prints a
// few of its results. Usage: mono ProviderExample.exe shop.ims [itemId] [headId]
using System;
using System.Data;
using System.Data.SQLite;
using System.Linq;
using Business.Data;
using Business.Data.Common;
using Dapper;
using InvPlusDBProvider;

namespace ProviderExample
{
    public static class Program
    {
        /// <summary>
        /// Settings go into GlobalProperty first, on a connection that is disposed once they are
        /// read. The helper is then built for branch 1, and the stock report and ledger span the
        /// financial year those settings give.
        /// </summary>
        static void Main(string[] args)
        {
            // An item or head id that is not given defaults to 1; text that is not a whole number
            // makes long.Parse throw FormatException.
            long itemId = args.Length > 1 ? long.Parse(args[1]) : 1;
            long headId = args.Length > 2 ? long.Parse(args[2]) : 1;
            var dbHelper = new DBHelperInvPlus() { DBCompanyNamePath = args[0] };
            using (var connection = new SQLiteConnection(dbHelper.ConnectionString))
            {
                FillGlobalProperty(connection, 1);
            }
            var sqlHelper = new SQLHelperInvPlus(dbHelper, 1);
            var g = GlobalProperty.Instance;

            Items item = sqlHelper.getItem(itemId);
            Console.WriteLine("Item " + item.Id + " " + item.name + ": stock " + sqlHelper.getStockByQty(item, "ALL") + " in all locations, " + sqlHelper.getStockByQty(item) + " at location " + item.default_Loc_Id);
            foreach (var stock in sqlHelper.getStockValueByItem(item, g.FyearStart, g.FyearEnd))
            {
                Console.WriteLine("  closing " + stock.Net_qty_CB + " " + stock.Uom_Symbol + " worth " + stock.amount_CB + " (opening " + stock.qty_OB + ", purchased " + stock.qty_Purchase + ", sold " + stock.qty_Sales + ")");
            }

            // DbConnection hands out a new closed connection, which Dapper opens for the query and
            // closes after it. Single throws when no head, or more than one head, has the id.
            Heads head = dbHelper.DbConnection.Query<Heads>("select * from Heads where Head_Id=@headId", new { headId }).Single();
            General_Ledger balance = sqlHelper.getLedgerBalance(head);
            Console.WriteLine("Head " + head.Head_Id + " " + head.name + ": debit " + balance.debit + ", credit " + balance.credit);
            foreach (var line in sqlHelper.getLedgerTransactions(head, g.FyearStart, g.FyearEnd))
            {
                Console.WriteLine("  " + line.date.ToString("yyyy-MM-dd") + " " + line.transactionType + " " + line.particular + ": debit " + line.debit + ", credit " + line.credit + ", balance " + line.balance);
            }
        }

        /// <summary>
        /// The caller's part: the company's settings, read from its database, for branch branchId.
        /// </summary>
        public static void FillGlobalProperty(IDbConnection connection, long branchId)
        {
            var g = GlobalProperty.Instance;
            g.BranchId = branchId;
            g.CompanySettings = connection.Query<company>("select * from company").First();
            g.BranchInfo = connection.Query<defaults>("select * from defaults").ToList();
            // First throws InvalidOperationException when no row matches, so a branch without a
            // defaults row stops the load here, after BranchInfo is already set.
            g.DefaultSettings = connection.Query<defaults>("select * from defaults where Branch_Id=@branchId", new { branchId }).First();
            g.SystemParameter = connection.Query<SystemParameter>("select * from SystemParameter").ToList();
            g.UnitType = connection.Query<unit_type>("select * from unit_type").ToList();
            g.ItemsGroups = connection.Query<Item_groups>("select * from Item_groups").ToList();
            g.FyearStart = g.CompanySettings.Period.Date;
            g.FyearEnd = g.FyearStart.AddYears(1).AddDays(-1);
            g.LoginDate = DateTime.Today;
            // Each special ledger rule belongs to the account group of the head that the branch's
            // defaults (or the first tax) name for it.
            Func<string, long> groupOf = sql => connection.ExecuteScalar<long>("select Group_Id from Heads where Head_Id=(" + sql + ")", new { branchId });
            // Each call nests the given select as a subquery on Heads. When no head matches,
            // Dapper's ExecuteScalar<long> returns 0 for the null result, and the list below drops
            // that 0.
            g.CashAccount = groupOf("select cashaccount_head from defaults where Branch_Id=@branchId");
            g.AccountPurchase = groupOf("select purchase_Head_Id from defaults where Branch_Id=@branchId");
            g.AccountSales = groupOf("select sales_Head_Id from defaults where Branch_Id=@branchId");
            g.IncomeAccount = groupOf("select addother_head from defaults where Branch_Id=@branchId");
            g.ExpenseAccount = groupOf("select roundamt_head from defaults where Branch_Id=@branchId");
            // The tax group comes from whichever Tax_Informations row the query returns first, and
            // it does not depend on the branch.
            g.TaxAccount = groupOf("select tax_head_Id from Tax_Informations limit 1");
            // The order is purchase, sales, tax, cash, income, expense. Zeros are dropped but
            // repeats are kept, so if the purchase and sales heads share group 7, the list holds
            // "7" twice.
            g.LedgerExtractonFromTransactions = new[] { g.AccountPurchase, g.AccountSales, g.TaxAccount, g.CashAccount, g.IncomeAccount, g.ExpenseAccount }
                .Where(s => s != 0).Select(s => s.ToString()).ToList();
        }
    }
}
