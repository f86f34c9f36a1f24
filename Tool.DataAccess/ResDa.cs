/*
 * Returns every stored T from one database file and then deletes the file, so each stored batch is
 * handed out once.
 */
using System.Collections.Generic;
using System.IO;
using DwrUtility;
using LiteDB;
using Tool.Common;
using Tool.Models;

namespace Tool.DataAccess
{
    internal class ResDa<T> : BaseData<T> where T : IDb
    {
        private static string DbName => E.D5 + Wa.Bx + Du.Fu;

        public ResDa() : base(DbName, null)
        {

        }

        internal List<T> GetListAndDelete()
        {
            // Checking first keeps a missing file from being created by opening it.
            if (!File.Exists(DbName))
                return new List<T>();
            var list = GetList();
            FileHelper.DeleteFile(DbName, false);
            return list;
        }
    }
}
