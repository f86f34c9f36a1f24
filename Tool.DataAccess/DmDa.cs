/*
 * Non-generic entry points that create a new DmDa<T> for each call and forward to it. Deletes are
 * first filtered to existing ids, and the D33 query is ordered with the newest CreateDate first.
 */
using System.Collections.Generic;
using System.Linq;
using Tool.Models;

namespace Tool.DataAccess
{
    internal class DmDa
    {

        private static readonly object Obj = new object();

        internal void InsertBulk<T>(List<T> lists) where T : IDb
        {
            // Obj is one lock for the whole class, so bulk inserts of every type through this
            // method run one at a time.
            lock (Obj)
            {
                DmDa<T> dataAccess = new DmDa<T>();
                dataAccess.Add(lists);
            }
        }

        internal List<T> GetList<T>() where T : IDb
        {
            DmDa<T> dataAccess = new DmDa<T>();
            return dataAccess.GetList();
        }

        internal bool DeleteBulk<T>(List<T> lists) where T : IDb
        {
            if (lists == null || lists.Count == 0)
                return true;
            var ids = lists.Select(p => p._id).ToList();
            return Delete<T>(ids);

        }
        internal bool Delete<T>(List<int> ids) where T : IDb
        {
            if (ids == null || ids.Count == 0)
                return true;
            DmDa<T> dataAccess = new DmDa<T>();
            var listAll = dataAccess.GetList();
            // Keeps only the requested ids that exist among stored records, each once. For
            // example, ids [2, 2, 9] with stored ids 2 and 5 give [2]. If none remain, the method
            // returns true without deleting anything.
            var listNew = ids.Join(listAll, p => p, p => p._id, (p, q) => p).Distinct().ToList();
            return  listNew.Count <= 0 || dataAccess.Delete(listNew);
        }

        /// <summary>
        /// 按发送模式查询数据
        /// </summary>
        internal List<D33> GetListByTypeEnum(Tem typeEnum)
        {
            DmDa<D33> dataAccess = new DmDa<D33>();
            return dataAccess.GetListByTypeEnum(typeEnum).OrderByDescending(p => p.CreateDate).ToList();
        }
    }
}
