/*
 * Generic forwarders that create a new DuDa<T> for each call to clear, upsert, insert, update or
 * read records, and ignore the bool result.
 */
using System.Collections.Generic;
using Tool.Models;

namespace Tool.DataAccess
{
    internal class DuDa
    {
        internal void Trancate<T>() where T : IDb
        {
            DuDa<T> dataAccess = new DuDa<T>();
            dataAccess.Trancate();
        }


        internal void Upserts<T>(List<T> lists) where T : IDb
        {
            // lists must not be null, because Count is read before any other check; an empty list
            // returns without touching the database.
            if (lists.Count== 0)
            {
                return;
            }
            DuDa<T> dataAccess = new DuDa<T>();
            dataAccess.Upsert(lists);
        }

        internal void InsertBulk<T>(List<T> lists) where T : IDb
        {
            // Class-wide lock, so bulk inserts of any type through this method run one at a time.
            lock (Obj)
            {
                DuDa<T> dataAccess = new DuDa<T>();
                dataAccess.Add(lists);
            }
        }

        internal void Updates<T>(List<T> lists) where T : IDb
        {
            DuDa<T> dataAccess = new DuDa<T>();
            dataAccess.Update(lists);
        }

        internal List<T> GetList<T>() where T : IDb
        {
            DuDa<T> dataAccess = new DuDa<T>();
            return dataAccess.GetList();
        }

        private static readonly object Obj = new object();
    }
}
