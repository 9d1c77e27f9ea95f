
namespace InventoryPlus
{
    public partial class MigrateDBInvPlus
    {
        /// <summary>
        /// Stays null when the parameterless constructor is used; only the other constructor
        /// assigns it.
        /// </summary>
        InvPlusDBProvider.DBHelperInvPlus DbInstnace;


        public MigrateDBInvPlus()
        {
        }

        /// <summary>
        /// Keeps the given helper for the upgrade steps.
        /// </summary>
        public MigrateDBInvPlus(InvPlusDBProvider.DBHelperInvPlus dbInstnace)
        { DbInstnace = dbInstnace; }

        public void updateToVer0001(string ver, string currentVer)
        {
        }

    }
}
