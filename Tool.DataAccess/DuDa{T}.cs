/*
 * Binds BaseData to one database file whose path joins two values with a forward slash.
 */
using Tool.Common;
using Tool.Models;

namespace Tool.DataAccess
{
    internal class DuDa<T> : BaseData<T> where T : IDb
    {
        private static string DbName => E.D5 + Ind.TempSaveDir + "/" + Qk.Df;

        public DuDa() : base(DbName, null)
        {

        }
    }
}
