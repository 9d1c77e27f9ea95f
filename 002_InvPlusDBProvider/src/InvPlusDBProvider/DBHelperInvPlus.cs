using System.Data;
using System.Data.SQLite;
using Dapper;

namespace InvPlusDBProvider
{
    /// <summary>
    /// Reaches one company database, a SQLite file. DbConnection hands out a fresh closed
    /// connection on every read, which Dapper opens and closes around each call, so many requests
    /// may query at once.
    /// </summary>
    public class DBHelperInvPlus
    {
        public string DBCompanyNamePath { get; set; }

        public virtual string ConnectionString
        {
            get { return "Data Source=" + DBCompanyNamePath; }
        }

        /// <summary>
        /// SQLite's null-replacement function, spliced into query text.
        /// </summary>
        public string NullString
        {
            get { return "ifnull"; }
        }

        public IDbConnection DbConnection
        {
            get { return GetNewConnection(); }
        }

        public IDbConnection GetNewConnection()
        {
            return new SQLiteConnection(ConnectionString);
        }

        /// <summary>
        /// Compacts the file; VACUUM cannot run inside a transaction, so it takes its own connection.
        /// </summary>
        public void VACUUMdb()
        {
            using (var connection = GetNewConnection())
            {
                connection.Execute("VACUUM");
            }
        }
    }
}
