using System;
using System.Collections.Generic;

namespace Business.Data.Common
{
    /// <summary>
    /// The settings of the open company, filled by the application that opens it.
    /// </summary>
    public class GlobalProperty
    {
        static GlobalProperty instance;
        public static GlobalProperty Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new GlobalProperty();
                }
                return instance;
            }
        }

        public long BranchId { get; set; }
        /// <summary>
        /// The defaults row of every branch.
        /// </summary>
        public List<defaults> BranchInfo { get; set; }
        public company CompanySettings { get; set; }
        public defaults DefaultSettings { get; set; }
        public List<SystemParameter> SystemParameter { get; set; }
        public List<unit_type> UnitType { get; set; }
        public List<Item_groups> ItemsGroups { get; set; }
        public DateTime FyearStart { get; set; }
        public DateTime FyearEnd { get; set; }
        public DateTime LoginDate { get; set; }

        // Account group ids (Heads.Group_Id) of the heads that get special ledger rules.
        public long CashAccount { get; set; }
        public long AccountPurchase { get; set; }
        public long AccountSales { get; set; }
        public long TaxAccount { get; set; }
        public long IncomeAccount { get; set; }
        public long ExpenseAccount { get; set; }

        /// <summary>
        /// Group ids, as text, whose ledgers are also extracted from the transactions.
        /// </summary>
        public List<string> LedgerExtractonFromTransactions { get; set; }
    }
}
