/*
 * Stores IDb entities in dm.db under the current save folder, and deletes them by id list or finds
 * them by send mode. The path is read from E.D5 and Ind.TempSaveDir when an instance is built, so
 * those settings must be set first.
 */
using System.Collections.Generic;
using System.Linq;
using LiteDB;
using Tool.Common;
using Tool.Models;

namespace Tool.DataAccess
{
    internal class DmDa<T> : BaseData<T> where T : IDb
    {
        private static string DbName => E.D5 + Ind.TempSaveDir + Sn.Rm;

        public DmDa() : base(DbName, null)
        {

        }


        public bool Delete(List<int> list)
        {
            var ids = list.Select(p => new BsonValue(p)).ToArray();
            // Returns true only when the deleted count equals the list length, so a missing or
            // repeated id gives false.
            return Db(db => db.DeleteMany(Query.In("_id", ids)) == list.Count);
        }

        /// <summary>
        /// 按发送模式查询数据
        /// </summary>
        internal List<T> GetListByTypeEnum(Tem typeEnum)
        {
            // The enum is compared as an integer, because Cks.All makes BSON store enums as
            // integers.
            var type = (int)typeEnum;
            return Db(db =>
            {
                return db.Find(Query.EQ(Qk.Ne, type)).ToList();
            });
        }
    }
}
