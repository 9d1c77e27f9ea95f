/*
 * Holds a database helper and backs up that helper's database file by copying it beside the
 * original under a version-named file. The backup reads its path from the helper, so it needs the
 * constructor that takes one.
 */
using System.IO;

namespace InventoryPlus
{
    public partial class MigrateDBInvPlus
    {
        InvPlusDBProvider.DBHelperInvPlus DbInstnace;
        private readonly NLog.Logger _logger = NLog.LogManager.GetCurrentClassLogger();


        public MigrateDBInvPlus()
        {
        }

        public MigrateDBInvPlus(InvPlusDBProvider.DBHelperInvPlus dbInstnace)
        { DbInstnace = dbInstnace; }

        public void updateToVer0001(string ver, string currentVer)
        {
        }

        /// <summary>
        /// Copies the database file beside itself, named after the version, e.g. "Shop.2-5-10.bak".
        /// </summary>
        void takeBackupOfDataFile(string ver)
        {
            // Overwrite is true, so rerunning for the same version replaces the earlier backup
            // instead of throwing.
            File.Copy(DbInstnace.DBCompanyNamePath, Path.ChangeExtension(DbInstnace.DBCompanyNamePath, ver + ".bak"), true);
        }

    }
}
