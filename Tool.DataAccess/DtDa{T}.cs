/*
 * Binds BaseData to one database file whose path joins three values.
 */
using Tool.Common;
using Tool.Models;

namespace Tool.DataAccess
{
    internal class DtDa<T> : BaseData<T> where T : IDb
    {
        private static string DbName => E.D5 + Ind.TempSaveDir + Eb.Bg;

        public DtDa() : base(DbName, null)
        {

        }
    }
}
