/*
 * Wraps basic create, read, update and delete calls on the LiteDB collection named after T, in one
 * database file per derived class. Every public operation goes through one of the two Db
 * overloads, which take a lock, open the file, pass the collection to the caller's delegate and
 * close the file again. Records are keyed by the int _id from IDb. Insert paths write the
 * generated id back into the model, and update paths look records up by it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DwrUtility;
using LiteDB;
using Tool.Models;

namespace Tool.DataAccess
{
    internal abstract class BaseData<T> where T : IDb
    {
        /// <param name="connectionString">连接字符串</param>
        /// <param name="log">日志方法</param>
        protected BaseData(string connectionString, Action<string> log)
        {
            ConnectionString = connectionString;
            connectionString.CreateDirByFilePath();
        }

        /// <summary>
        /// Passed unchanged to LiteDatabase on every call, so it may be a plain file path or a full
        /// LiteDB connection string.
        /// </summary>
        private string ConnectionString { get; }

        public void Db(Action<ILiteCollection<T>> action)
        {
            // Obj is static in a generic class, so there is one lock per closed type T: calls for
            // the same T are serialized across all instances, while calls for different T are not
            // serialized by this lock.
            lock (Obj)
            {
                // A new database is opened and disposed on each call, so the file is released
                // between operations.
                using (var db = new LiteDatabase(ConnectionString, null))
                {
                    var collection = db.GetCollection<T>();
                    // Any exception from the action reaches the caller, so a failed write is not
                    // taken for a successful one.
                    action.Invoke(collection);
                }
            }
        }

        public TReturn Db<TReturn>(Func<ILiteCollection<T>, TReturn> func)
        {
            lock (Obj)
            {
                using (var db = new LiteDatabase(ConnectionString, null))
                {
                    var collection = db.GetCollection<T>();
                    // On failure the exception reaches the caller, rather than false, 0 or null,
                    // the same values as an empty or missing result.
                    return func.Invoke(collection);
                }
            }
        }


        public T Get(BsonValue id)
        {
            return Db(db => db.FindById(id));
        }

        public List<T> GetList()
        {
            return Db(db => db.FindAll().ToList());
        }

        public bool Add(T m)
        {
            // A null model counts as success and nothing is written.
            if (m == null)
                return true;
            return Db(db =>
            {
                // LiteDB returns the new id as a BsonValue, which is read as int and stored back
                // on the model for later updates and deletes.
                m._id = (int)db.Insert(m);
                return m._id > 0;
            });
        }

        public bool Add(List<T> list)
        {
            if (list == null || list.Count == 0)
                return true;

            // Distinct uses T's own equality, which is by reference unless T overrides it. For
            // example, [a, a, b] becomes [a, b], and the call succeeds when InsertBulk reports 2.
            var listNew = list.Distinct().ToList();
            // Success means every distinct item was inserted; a failure throws.
            return Db(db => db.InsertBulk(listNew, 5000)) == listNew.Count;
        }

        public bool Update(T m)
        {
            if (m == null)
                return true;
            // LiteDB returns false when no stored document has this _id.
            return Db(db => db.Update(m._id, m));
        }

        public bool Update(List<T> list)
        {
            if (list == null || list.Count == 0)
                return true;
            var listNew = list.Distinct().ToList();
            return Db(db => db.Update(listNew)) == listNew.Count;
        }


        public bool Upsert(T m)
        {
            if (m == null)
                return true;
            return Db(
                db =>
                {
                    // A positive _id is treated as an existing record and updated. Zero or less
                    // takes the insert path, which writes back the generated id.
                    if (m._id > 0)
                    {
                        return db.Update(m);
                    }
                    m._id = (int)db.Insert(m);
                    return m._id > 0;
                });
        }

        public bool Upsert(List<T> list)
        {

            if (list == null || list.Count == 0)
                return true;
            var listNew = list.Distinct().ToList();
            return Db(db =>
            {
                var defaultT = default(T);
                // Loads the whole collection to learn which ids exist.
                var stored = db.FindAll().ToList();
                var updateListData = listNew.Join(stored, p => p._id, p => p._id, (p, q) => new
                {
                    p,
                    q
                }).Where(m => !m.q.Equals(defaultT)).Select(m => m.p).ToList();

                // Items with no match in the update list become inserts. For example, ids 0, 3 and
                // 7 with only 3 stored give update [3] and insert [0, 7].
                var insertListData = listNew.GroupJoin(updateListData, ls => ls._id, ud => ud._id, (ls, temp) => new
                {
                    ls,
                    temp
                }).Where(a => !a.temp.Any()).Select(a => a.ls).ToList();


                int count = 0;
                if (insertListData.Count > 0)
                {
                    insertListData.ForEach(p =>
                    {
                        // A positive id with no stored document is reset to 0, so LiteDB generates
                        // a new id for it instead of using 7.
                        if (p._id > 0)
                        {
                            p._id = 0;
                        }
                    });
                    count += db.InsertBulk(insertListData, 5000);
                }
                if (updateListData.Count > 0)
                {
                    count += db.Update(updateListData);
                }
                // In the example, 2 inserts plus 1 update make 3, which equals listNew.Count, so
                // the call returns true.
                return count;
            }) == listNew.Count;
        }

        public bool Delete(BsonValue id)
        {
            return Db(db => db.Delete(id));
        }

        /// <summary>
        /// 清除所有
        /// </summary>
        /// <returns>返回删除的条数</returns>
        public int Trancate()
        {
            // Deletes every document and returns the count; a failure throws.
            return Db(db => db.DeleteMany(p => true));
        }

        public bool Upone(T m)
        {
            // Unlike the other single-item methods, a null model returns false here and the
            // collection is left untouched.
            if (m == null)
                return false;


            return Db(db =>
            {
                // Clears the collection inside the same locked call, so after success it holds
                // only this document.
                db.DeleteMany(p => true);
                m._id = (int)db.Insert(m);
                return m._id > 0;
            });
        }

        private static readonly object Obj = new object();
    }
}
