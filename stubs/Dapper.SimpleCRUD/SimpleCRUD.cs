// Stand-in for the Dapper.SimpleCRUD package (not served here): only the two calls this project
// makes, reading the table named after the class through Dapper.
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Dapper
{
    public static class SimpleCRUD
    {
        /// <summary>
        /// The row of table T whose Id is id, or null.
        /// </summary>
        public static T Get<T>(this IDbConnection connection, object id)
        {
            return connection.Query<T>("select * from " + typeof(T).Name + " where Id = @id", new { id }).FirstOrDefault();
        }

        /// <summary>
        /// Every row of table T.
        /// </summary>
        public static IEnumerable<T> GetList<T>(this IDbConnection connection)
        {
            return connection.Query<T>("select * from " + typeof(T).Name);
        }
    }
}
