/*
 * Runs each upgrade step on a new schema file that has been brought up to the step before it. It
 * checks the rows the step rewrites and the columns it adds. It also checks that a failing step
 * leaves both the schema and the stored version unchanged.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace InventoryPlus.Tests
{
    public class MigrationTests
    {
        /// <summary>
        /// Single requires the company table to hold exactly one row.
        /// </summary>
        static string Version(string path) => CompanyDatabase.Query<string>(path, "select application_vershion from company").Single();

        static void RunStep(string path, int step)
        {
            // Clearing Log first means any error found in it came from this step alone.
            CompanyDatabase.Log.Logs.Clear();
            CompanyDatabase.Upgrade(path, step, step + 1);
            Assert.Empty(CompanyDatabase.Log.Logs);
            Assert.Equal(CompanyDatabase.Steps[step].Version, Version(path));
            // The backup sits beside the file: for shop.ims and 2.5.10 it is shop.2-5-10.bak.
            Assert.True(File.Exists(Path.ChangeExtension(path, CompanyDatabase.Steps[step].Version.Replace(".", "-") + ".bak")));
        }

        [Fact]
        public void Step2510ShiftsGroupIdsAndRebuildsUnitTypes()
        {
            string path = CompanyDatabase.NewSchemaFile();
            CompanyDatabase.Execute(path, @"insert into Item_groups (Id, group_name, stock_type, under) values (1, 'Grocery', 1, null), (2, 'Rice', 1, 1);
                insert into unit_type (type, decimal_part) values ('Kg', 3);
                insert into Items (Id, name, gpname, unit) values (7, 'Rice', 'Grocery', 'Kg');");

            RunStep(path, 0);

            // The old ids move up by one: 1 becomes 2, and 2 becomes 3 with its parent changing
            // from 1 to 2. A new root named Primary takes Id 1.
            Assert.Equal(new (long, long?)[] { (1, null), (2, null), (3, 2) }, CompanyDatabase.Query<(long, long?)>(path, "select Id, under from Item_groups order by Id"));
            Assert.Equal("Primary", CompanyDatabase.Query<string>(path, "select group_name from Item_groups where Id=1").Single());
            // The item's group text Grocery resolves to that group's shifted id, 2.
            Assert.Equal(2, CompanyDatabase.Query<long>(path, "select group_Id from Items where Id=7").Single());
            long kg = CompanyDatabase.Query<long>(path, "select Id from unit_type where name='Kg' and symbol='Kg' and decimal_part=3").Single();
            // The unit text Kg is replaced by the id of the unit_type row rebuilt from the old
            // one.
            Assert.Equal(kg, CompanyDatabase.Query<long>(path, "select unit from Items where Id=7").Single());
            Assert.True(CompanyDatabase.HasColumn(path, "Items", "allow_Nill_Stock"));

            // A second run of the same step must again log nothing and keep the version.
            RunStep(path, 0);
        }

        [Fact]
        public void Step2710AddsCategoriesAndKeepsHeadsLive()
        {
            string path = CompanyDatabase.NewSchemaFile();
            CompanyDatabase.Upgrade(path, 0, 1);

            RunStep(path, 1);

            Assert.Equal("Primary", CompanyDatabase.Query<string>(path, "select Category_name from Item_Category where Id=1").Single());
            // Distinct yields a single 0, so no Heads row is left marked as deleted.
            Assert.Equal(new long[] { 0 }, CompanyDatabase.Query<long>(path, "select distinct is_deleted from Heads"));
        }

        [Fact]
        public void Step1900LinksThePreviousFinancialYearFile()
        {
            string path = CompanyDatabase.NewSchemaFile();
            CompanyDatabase.Execute(path, "update company set CompanyIdentity='C1'");
            // A second file in the same folder, with the same CompanyIdentity and an earlier
            // Period, is the one the step should link as the previous year.
            CompanyDatabase.Execute(CompanyDatabase.NewSchemaFile("last-year.ims", Path.GetDirectoryName(path)), "update company set CompanyIdentity='C1', Period='2019-04-01 00:00:00'");
            CompanyDatabase.Upgrade(path, 0, 2);
            CompanyDatabase.Execute(path, "insert into Brokerage (Id, name, Head_Id) values (1, 'Agent', 9)");

            RunStep(path, 2);

            // Only the file name is stored, not the full path, and with no later file FYDBNext
            // stays null.
            Assert.Equal("last-year.ims", CompanyDatabase.Query<string>(path, "select FYDBPrevious from company").Single());
            Assert.Null(CompanyDatabase.Query<string>(path, "select FYDBNext from company").Single());
            // The broker's Head_Id 9 is copied into the new customer tag column.
            Assert.Equal(9, CompanyDatabase.Query<long>(path, "select Head_Id_Tag_Customer from Brokerage").Single());
            Assert.True(CompanyDatabase.HasColumn(path, "Purchase_invoice", "selling_rate"));
        }

        [Fact]
        public void Step2000PostsOpeningBalancesToTheCashbook()
        {
            string path = CompanyDatabase.NewSchemaFile();
            CompanyDatabase.Execute(path, "insert into Heads (Head_Id, name, Group_Id, ob, obtype) values (10, 'Ravi', 18, 250, 'CR'), (11, 'Bank', 18, 75.5, 'DR')");
            CompanyDatabase.Upgrade(path, 0, 3);
            var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            // Under de-DE the decimal separator is a comma, which tests that 75.5 is still posted
            // correctly. The finally block restores the culture for later tests.
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            try
            {
                RunStep(path, 3);
            }
            finally
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = culture;
            }

            var ob = CompanyDatabase.Query<(long, decimal, decimal, string)>(path, "select Head_Id, debit, credit, date(date) from cashbook where vratype='OB' and Head_Id in (10, 11) order by Head_Id").ToList();
            // A CR opening balance becomes a credit and a DR balance becomes a debit, both dated
            // 2020-04-01.
            Assert.Equal((10L, 0m, 250m, "2020-04-01"), ob[0]);
            Assert.Equal((11L, 75.5m, 0m, "2020-04-01"), ob[1]);
            Assert.True(CompanyDatabase.HasColumn(path, "Locations", "under"));
        }

        [Fact]
        public void Step2100KeysAddressesAndDefaultsByBranch()
        {
            string path = CompanyDatabase.NewSchemaFile();
            CompanyDatabase.Upgrade(path, 0, 4);
            CompanyDatabase.Execute(path, "insert into Estimation_address (bill_no, Name) values (5, 'Ravi')");

            RunStep(path, 4);

            Assert.Equal(1, CompanyDatabase.Query<long>(path, "select Branch_Id from Estimation_address where bill_no=5 and Name='Ravi'").Single());
            Assert.Equal(1, CompanyDatabase.Query<long>(path, "select Branch_Id from defaults").Single());
            Assert.True(CompanyDatabase.HasColumn(path, "Sales_header", "CurrencyConvertionRate"));
            Assert.True(CompanyDatabase.HasColumn(path, "Estimation_details", "splFld2"));
        }

        [Fact]
        public void AFailingStepRollsBackAndLeavesTheFileAsItWas()
        {
            string path = CompanyDatabase.NewSchemaFile();
            CompanyDatabase.Upgrade(path, 0, 3);
            // Without this index, the 2.0.0 step raises the SQLiteException expected below.
            CompanyDatabase.Execute(path, "drop index coverindexSales_payment_mode");
            // Takes a snapshot of every object's SQL, so it can be compared after the failure.
            var before = CompanyDatabase.Query<string>(path, "select sql from sqlite_master order by name").ToList();
            CompanyDatabase.Log.Logs.Clear();

            Assert.Throws<System.Data.SQLite.SQLiteException>(() => CompanyDatabase.Upgrade(path, 3, 4));

            Assert.NotEmpty(CompanyDatabase.Log.Logs);
            Assert.Equal(before, CompanyDatabase.Query<string>(path, "select sql from sqlite_master order by name"));
            Assert.Equal("1.9.0", Version(path));

            path = CompanyDatabase.NewSchemaFile();
            CompanyDatabase.Upgrade(path, 0, 1);
            // Report id 27 is already taken, so step 2.7.10 fails on a unique constraint and logs
            // exactly one error.
            CompanyDatabase.Execute(path, "insert into Reports_Info (Id, name) values (27, 'Mine')");
            CompanyDatabase.Log.Logs.Clear();

            Assert.Throws<System.Data.SQLite.SQLiteException>(() => CompanyDatabase.Upgrade(path, 1, 2));

            Assert.Contains("UNIQUE", CompanyDatabase.Log.Logs.Single());
            // The version stays at the last step that succeeded.
            Assert.Equal("2.5.10", Version(path));
        }
    }
}
