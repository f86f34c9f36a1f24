/*
 * Tests the data access classes against LiteDB files. Each test gets a fresh temp folder, so every
 * store starts empty and ids start at 1. Parallel runs are off for the assembly because E and Ind
 * hold static settings shared by all tests. Each test writes through a store and checks the
 * results by reading back, sometimes by opening the file directly with LiteDatabase.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LiteDB;
using Tool.Common;
using Tool.DataAccess;
using Tool.Models;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tool.Tests
{
    public class DataAccessTests
    {
        public DataAccessTests()
        {
            // xUnit makes one instance per test, so this constructor gives each test its own
            // Guid-named folder.
            E.D5 = Path.Combine(Path.GetTempPath(), "tool-tests", Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(E.D5);
            Ind.TempSaveDir = "task";
            Scg.ConfigFilter();
        }

        /// <summary>
        /// Only the day varies, so tests can tell records apart and check order by CreateDate.Day.
        /// </summary>
        private static D33 Make(Tem mode, int day) => new D33 { SendMode = mode, CreateDate = new DateTime(2026, 1, day) };

        [Fact]
        public void EntityStoreAddsGetsUpdatesUpsertsAndDeletes()
        {
            var store = new TslDa<D33>();
            var first = Make(Tem.A, 1);
            Assert.True(store.Add(first));
            var list = new List<D33> { Make(Tem.A, 2), Make(Tem.B, 3) };
            Assert.True(store.Add(list));
            // Add fills _id on the passed objects with 1, 2 and 3 in insertion order.
            Assert.Equal(new[] { 1, 2, 3 }, new[] { first._id, list[0]._id, list[1]._id });

            first.SendMode = Tem.B;
            Assert.True(store.Update(first));
            Assert.Equal(Tem.B, store.Get(first._id).SendMode);
            list.ForEach(p => p.SendMode = Tem.B);
            Assert.True(store.Update(list));

            // Upsert: the stored entity is updated, the new one inserted.
            first.CreateDate = new DateTime(2026, 2, 1);
            var fresh = Make(Tem.A, 4);
            // first has a stored id, so it is updated; fresh has id 0, so it is inserted as id 4.
            Assert.True(store.Upsert(new List<D33> { first, fresh }));
            Assert.Equal(4, fresh._id);
            Assert.Equal(new DateTime(2026, 2, 1), store.Get(1).CreateDate);
            // Ids 1 to 3 were all set to B by the updates, and the upsert of first kept B.
            Assert.True(store.GetList().Take(3).All(p => p.SendMode == Tem.B));
            Assert.True(store.Upsert(Make(Tem.A, 5)));
            // Upsert of id 99, which is not stored, returns false.
            Assert.False(store.Upsert(new D33 { _id = 99 }));

            Assert.True(store.Delete(2));
            Assert.Null(store.Get(2));
            // Trancate returns the number removed: ids 1, 3, 4 and 5 remain after id 2 was
            // deleted, so 4.
            Assert.Equal(4, store.Trancate());
            Assert.True(store.Upone(Make(Tem.A, 6)));
            Assert.True(store.Upone(Make(Tem.B, 7)));
            // Upone keeps a single record, so after two calls only the second one, with mode B,
            // remains.
            Assert.Equal(Tem.B, Assert.Single(store.GetList()).SendMode);
        }

        [Fact]
        public void DmDaDeletesOnlyExistingIdsAndListsOneModeNewestFirst()
        {
            var dm = new DmDa();
            dm.InsertBulk(new List<D33> { Make(Tem.A, 1), Make(Tem.B, 2), Make(Tem.A, 3), Make(Tem.A, 2) });
            // The rows are ids 1 to 4: A day 1, B day 2, A day 3 and A day 2.
            Assert.Equal(4, dm.GetList<D33>().Count);

            var modeA = dm.GetListByTypeEnum(Tem.A);
            // The mode A rows are days 1, 3 and 2, and the list comes newest first: 3, 2, 1.
            Assert.Equal(new[] { 3, 2, 1 }, modeA.Select(p => p.CreateDate.Day));

            // Ids that do not exist still give true, and so does a list with a repeated id.
            Assert.True(dm.Delete<D33>(new List<int> { 50, 51 }));
            Assert.True(dm.Delete<D33>(new List<int> { 1, 1, 50 }));
            Assert.True(dm.DeleteBulk(new List<D33> { new D33 { _id = 2 } }));
            // Id 1 went by Delete and id 2 by DeleteBulk, which only needs the _id, leaving 3 and
            // 4.
            Assert.Equal(new[] { 3, 4 }, dm.GetList<D33>().Select(p => p._id));
            // The only mode B row was id 2.
            Assert.Empty(dm.GetListByTypeEnum(Tem.B));
        }

        [Fact]
        public void DtDaInsertsUpdatesAndLists()
        {
            var dt = new DtDa();
            var one = new D8 { ObjectUrl = "http://a/1" };
            dt.Insert(one);
            dt.InsertBulk(new List<D8> { new D8 { ObjectUrl = "http://a/2" } });
            one.ContentType = "text/css";
            // Insert set one's _id, and Update finds the row by it.
            dt.Update(new List<D8> { one });
            var all = dt.GetList<D8>();
            Assert.Equal(new[] { "http://a/1", "http://a/2" }, all.Select(p => p.ObjectUrl));
            // The list comes back in insertion order, so one comes first.
            Assert.Equal("text/css", all[0].ContentType);
        }

        [Fact]
        public void DuDaUpsertsUpdatesInsertsAndTruncates()
        {
            var du = new DuDa();
            var one = new D10 { PageUrl = "p1" };
            du.Upserts(new List<D10> { one });
            du.InsertBulk(new List<D10> { new D10 { PageUrl = "p2" } });
            one.PageUrl = "p1b";
            // one already has id 1 and is updated; the new D10 has no id and becomes id 3.
            du.Upserts(new List<D10> { one, new D10 { PageUrl = "p3" } });
            // Updates matches by _id only, so a new object with id 2 overwrites p2.
            du.Updates(new List<D10> { new D10 { _id = 2, PageUrl = "p2b" } });
            Assert.Equal(new[] { "p1b", "p2b", "p3" }, du.GetList<D10>().Select(p => p.PageUrl));
            du.Trancate<D10>();
            Assert.Empty(du.GetList<D10>());
        }

        [Fact]
        public void ResDaHandsOutRecordsOnceThenDeletesTheFile()
        {
            // With no file yet, the result is an empty list.
            Assert.Empty(new ResDa<D14>().GetListAndDelete());
            new ResDa<D14>().Add(new D14 { PageUrl = "r" });
            Assert.Equal("r", Assert.Single(new ResDa<D14>().GetListAndDelete()).PageUrl);
            // After its records are handed out, the whole file at E.D5 + res.db is deleted,
            // outside the save folder, so the next call is empty again.
            Assert.False(File.Exists(E.D5 + Wa.Bx + Du.Fu));
            Assert.Empty(new ResDa<D14>().GetListAndDelete());

            // A record that cannot be read fails the call and keeps the file.
            using (var db = new LiteDatabase(E.D5 + Wa.Bx + Du.Fu))
                db.GetCollection("D14").Insert(new BsonDocument { ["HttpStatusCode"] = "x" });
            // HttpStatusCode is an int property, so the stored string "x" cannot be mapped and the
            // read throws.
            Assert.ThrowsAny<Exception>(() => new ResDa<D14>().GetListAndDelete());
            Assert.True(File.Exists(E.D5 + Wa.Bx + Du.Fu));
        }

        [Fact]
        public void ScDaGivesFreshThenFirstStored()
        {
            var sc = new ScDa<D16>();
            // With nothing stored, Get returns a new object with _id 0 rather than null.
            Assert.Equal(0, sc.Get()._id);
            sc.Add(new List<D16> { new D16 { PageUrl = "first" }, new D16 { PageUrl = "second" } });
            // Of the stored records, the first one added is the one returned.
            Assert.Equal("first", sc.Get().PageUrl);
        }

        [Fact]
        public void KaMiDaStoresNewestKeyAndRefusesWhenTheClockWentBack()
        {
            var ka = new KaMiDa();
            // With no D24 stored yet, GetServer gives null.
            Assert.Null(ka.GetServer());
            Assert.True(ka.AddKaMi("k1", "s1"));
            Assert.True(ka.AddKaMi("k2", "s2"));
            // GetKaMi gives the newest key, k2.
            Assert.Equal(("k2", "s2"), (ka.GetKaMi().K, ka.GetKaMi().S));

            // KaMiDa fixes its path on first use, which is here, after this test set E.D5.
            using (var db = new LiteDatabase(E.D5 + Qk.Fx))
            {
                var older = new D24();
                var newer = new D24();
                // newer is inserted first, so insertion order cannot explain the result; GetServer
                // picks by the Guid order, which NewId makes follow creation.
                db.Insert(newer);
                db.Insert(older);
                Assert.Equal(newer.Id, ka.GetServer().Id);
                // A stored key whose id sorts above any id made now, as after the clock went back.
                db.Insert(new D23 { Id = Guid.Parse("ffffffff-ffff-ffff-ffff-ffffffffffff"), K = "future" });
            }
            // A new key's id sorts below the stored one, so AddKaMi returns false and stores
            // nothing: k1, k2 and the future key remain.
            Assert.False(ka.AddKaMi("k3", "s3"));
            Assert.Equal(3, new LiteDatabase(E.D5 + Qk.Fx).GetList<D23>().Count);
        }

        [Fact]
        public void PrsDaAppendsToAPasswordProtectedFile()
        {
            var path = E.D5 + "prs.db";
            // Both calls append to the same collection, in a file opened with the password pw.
            new PrsDa().Prs("10:00", path, "pw", "times");
            new PrsDa().Prs("11:00", path, "pw", "times");
            using (var db = new LiteDatabase(new ConnectionString { Filename = path, Password = "pw" }))
                Assert.Equal(new[] { "10:00", "11:00" }, db.GetCollection<Prs>("times").FindAll().Select(p => p.S).OrderBy(p => p));
            // Opening the file without the password throws.
            Assert.ThrowsAny<Exception>(() => new LiteDatabase(path).GetCollectionNames().ToList());
        }

        [Fact]
        public void ReInsertsAndUpdatesByIdAndLists()
        {
            // Insert, Update and GetList are called on the LiteDatabase itself and match D23 by
            // its Guid Id.
            using var db = new LiteDatabase(E.D5 + "re.db");
            var key = new D23 { K = "a" };
            db.Insert(key);
            db.Insert(new D23 { K = "b" });
            key.K = "c";
            // key keeps its Guid Id, so Update finds the stored row and changes a to c.
            Assert.True(db.Update(key));
            Assert.Equal(new[] { "b", "c" }, db.GetList<D23>().Select(p => p.K).OrderBy(p => p));
            // The filter overload returns only the matching row, the one updated.
            Assert.Equal(key.Id, Assert.Single(db.GetList<D23>(p => p.K == "c")).Id);
        }

        [Fact]
        public void ConfigFilterKeepsHtmlAttributeOutOfStoredDocuments()
        {
            // ConfigFilter ran in the constructor, so HtmlAttribute is not written.
            new DtDa<D7>().Add(new D7 { PageUrl = "p", HtmlAttribute = "<a>" });
            // DtDa<D7> writes to dt.db under the save folder.
            using var db = new LiteDatabase(E.D5 + Ind.TempSaveDir + Eb.Bg);
            var doc = db.GetCollection("D7").FindAll().Single();
            Assert.Equal("p", doc["PageUrl"].AsString);
            Assert.False(doc.ContainsKey("HtmlAttribute"));
        }
    }
}
