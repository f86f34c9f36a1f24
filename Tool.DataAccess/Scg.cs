/*
 * Sets the global LiteDB mapper to leave HtmlAttribute out of five entity types; this mapper is
 * used by any LiteDatabase opened without its own.
 */
using System;
using LiteDB;
using Tool.Common;
using Tool.Models;

namespace Tool.DataAccess
{
    internal class Scg
    {
        internal static void ConfigFilter()
        {
            // Every exception is swallowed, and one thrown by Cks.All() also skips all five mapper
            // settings.
            try
            {
                Cks.All();
                BsonMapper.Global.Entity<D7>().Ignore(m => m.HtmlAttribute);
                BsonMapper.Global.Entity<D8>().Ignore(m => m.HtmlAttribute);
                BsonMapper.Global.Entity<D10>().Ignore(m => m.HtmlAttribute);
                BsonMapper.Global.Entity<D16>().Ignore(m => m.HtmlAttribute);
                BsonMapper.Global.Entity<D14>().Ignore(m => m.HtmlAttribute);

            }
            catch (Exception)
            {

            }
        }
    }
}
