/*
 * Binds BaseData to one database file whose path joins two values.
 */
using Tool.Common;
using Tool.Models;

namespace Tool.DataAccess
{
    internal class TslDa<T> : BaseData<T> where T : IDb
    {
        private static string DbName => E.D5 + Ro.Td;

        public TslDa() : base(DbName, null)
        {

        }
    }
}
