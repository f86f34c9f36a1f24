/*
 * Stores D23 records and reads D23 and D24 records in one LiteDB file, using the Re extensions.
 * Each call opens its own connection and takes no lock. Records are ordered by their Guid Id
 * compared as SqlGuid, and reads return the record with the greatest Id in that order.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Linq;
using DwrUtility;
using LiteDB;
using MassTransit;
using Tool.Common;
using Tool.Models;

namespace Tool.DataAccess
{
    internal class KaMiDa
    {
        private static readonly string ConnString = E.D5 + Qk.Fx;

        protected T Db<T>(Func<LiteDatabase, T> func)
        {
            using (var db = new LiteDatabase(ConnString))
            {
                return func(db);
            }
        }

        protected void Db(Action<LiteDatabase> action)
        {
            using (var db = new LiteDatabase(ConnString))
            {
                action(db);
            }
        }

        private bool Check<T>() where T : IId
        {
            // Greatest stored Id as a SqlGuid. With no records, FirstOrDefault gives
            // default(SqlGuid), whose IsNull is true, so the check passes.
            var maxId = Db(
                db => db.GetList<T>().Select(p => p.Id.ToSqlGuid()).OrderByDescending(p => p).FirstOrDefault());
            if (!maxId.IsNull)
            {
                // A newly generated NewId is compared with the stored maximum. The check fails
                // when the new id does not sort above it, and AddKaMi then stores nothing and
                // returns false.
                var newId = NewId.NextGuid().ToSqlGuid();
                List<SqlGuid> ids = new List<SqlGuid>();
                ids.Add(maxId.Value);
                ids.Add(newId);
                var maxNewId = ids.OrderByDescending(p => p).FirstOrDefault();
                if (maxNewId != newId)
                {
                    return false;
                }
            }

            return true;
        }
        internal bool AddKaMi(String key, String salt)
        {
            bool checkOk = Check<D23>();
            if (!checkOk)
            {
                return false;
            }
            D23 kamiModel = new D23()
            {
                K = key,
                S = salt
            };

            Db(db => db.Insert(kamiModel));
            return true;
        }
        internal D23 GetKaMi()
        {
            return Get<D23>();
        }

        internal D24 GetServer()
        {
            return Get<D24>();
        }
        private T Get<T>() where T : IId
        {
            // Returns default when no records exist.
            return Db(db => db.GetList<T>().OrderByDescending(p => p.Id.ToSqlGuid()).FirstOrDefault());
        }
    }
}
