/*
 * Appends one Prs record, with a new random Guid and the given time text, to a named collection in
 * a caller-chosen, password-protected LiteDB file.
 */
using System;
using LiteDB;
using Tool.Models;

namespace Tool.DataAccess
{
    internal class PrsDa
    {
        internal void Prs(string prsTime, string dbPath, string password, string tabName)
        {
            using (LiteDatabase db = new LiteDatabase(new ConnectionString { Filename = dbPath, Password = password }))
            {
                db.GetCollection<Prs>(tabName).Insert(new Prs
                {
                    Id = Guid.NewGuid(),
                    S = prsTime
                });
            }
        }
    }
}
