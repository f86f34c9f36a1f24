/*
 * Generic forwarders that create a new DtDa<T> for each call and discard its bool result, so
 * callers learn of a failure only through an exception.
 */
using System.Collections.Generic;
using Tool.Models;

namespace Tool.DataAccess
{
    internal class DtDa
    {
        internal void Insert<T>(T model) where T : IDb
        {
            DtDa<T> dataAccess = new DtDa<T>();
            dataAccess.Add(model);
        }

        internal void InsertBulk<T>(List<T> lists) where T : IDb
        {
            // A class-wide lock on top of the per-type lock in BaseData, so bulk inserts of
            // different types through this method also run one at a time.
            lock (Obj)
            {
                DtDa<T> dataAccess = new DtDa<T>();
                dataAccess.Add(lists);
            }
        }

        internal void Update<T>(List<T> lists) where T : IDb
        {
            DtDa<T> dataAccess = new DtDa<T>();
            dataAccess.Update(lists);
        }

        internal List<T> GetList<T>() where T : IDb
        {
            DtDa<T> dataAccess = new DtDa<T>();
            return dataAccess.GetList();
        }

        private static readonly object Obj = new object();
    }
}
