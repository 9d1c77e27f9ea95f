using System.Collections.Generic;
using Business.Data;

namespace Common.Utilities
{
    /// <summary>
    /// Balances of ledger lines and rates of items in their other units.
    /// </summary>
    public class GlobalUtil
    {
        static GlobalUtil instance;
        public static GlobalUtil Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new GlobalUtil();
                }
                return instance;
            }
        }

        /// <summary>
        /// Nets debit against credit, so only the larger side is left, holding the difference.
        /// </summary>
        public General_Ledger GetBalance(General_Ledger ledger)
        {
            decimal net = (ledger.debit ?? 0) - (ledger.credit ?? 0);
            ledger.debit = net > 0 ? net : 0;
            ledger.credit = net < 0 ? -net : 0;
            return ledger;
        }

        /// <summary>
        /// A cash head's lines are the parties' side of each payment (money received credits
        /// it), so its balance is netted the other way round: cash in hand ends on the debit side.
        /// </summary>
        public General_Ledger GetBalanceCash(General_Ledger ledger)
        {
            decimal? debit = ledger.debit;
            ledger.debit = ledger.credit;
            ledger.credit = debit;
            return GetBalance(ledger);
        }

        /// <summary>
        /// Sets each line's balance to the debit less credit of it and every line before it.
        /// </summary>
        public List<General_Ledger> GetRunningBalance(List<General_Ledger> lines)
        {
            return RunningBalance(lines, 1);
        }

        /// <summary>
        /// The running balance of a cash head, taken the other way round as in GetBalanceCash.
        /// </summary>
        public List<General_Ledger> GetRunningBalanceCash(List<General_Ledger> lines)
        {
            return RunningBalance(lines, -1);
        }

        static List<General_Ledger> RunningBalance(List<General_Ledger> lines, int sign)
        {
            decimal balance = 0;
            foreach (var line in lines)
            {
                balance += sign * ((line.debit ?? 0) - (line.credit ?? 0));
                line.balance = balance;
            }
            return lines;
        }

        /// <summary>
        /// The item's selling rate in unit uom: its own rate in its base unit, its
        /// uom_selling_rate in its other unit.
        /// </summary>
        public decimal? getItemUOMSellingRate(Items item, long uom)
        {
            return uom == item.unit ? item.selling_rate : item.uom_selling_rate;
        }
    }
}
