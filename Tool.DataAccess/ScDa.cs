/*
 * Returns the first stored T from one database file, or a new T when the file is missing or holds
 * no records.
 */
using System.IO;
using System.Linq;
using Tool.Common;
using Tool.Models;

namespace Tool.DataAccess
{
    internal class ScDa<T> : BaseData<T> where T : IDb, new()
    {
        private static string DbName => E.D5 + Du.Tp;

        public ScDa() : base(DbName, null)
        {

        }

        internal T Get()
        {
            // Checking first avoids creating the file just to read it.
            if (!File.Exists(DbName))
                return new T();
            var model = GetList().FirstOrDefault();
            if (model == null)
                model = new T();
            return model;
        }
    }
}
