/*
 * Data types shared by storage and fetching. Entities are keyed either by LiteDB int ids (IDb) or
 * by Guids made with NewId (IId). The page objects derive from DbObject, and a fetch records the
 * response status and content type on them. The last types are the request settings and the
 * translator's reply.
 */
using System;
using System.Collections.Generic;
using MassTransit;

namespace Tool.Models
{
    /// <summary>An entity with LiteDB's int auto-increment id.</summary>
    public interface IDb
    {
        int _id { get; set; }
    }

    public interface IId
    {
        Guid Id { get; set; }
    }

    /// <summary>A page object: what is fetched for it, and what the fetch records on it.</summary>
    public interface IDbObject
    {
        string ObjectUrl { get; }
        string PageUrl { get; }
        /// <summary>
        /// Status and type are write-only on the interface, so a fetch can record them through it;
        /// DbObject adds the getters that storage and tests read.
        /// </summary>
        int HttpStatusCode { set; }
        string ContentType { set; }
    }

    /// <summary>A card key and its salt.</summary>
    public class D23 : IId
    {
        /// <summary>
        /// NewId.NextGuid gives ids that rise with creation time, so sorting by Id sorts by age. A
        /// new D23 gets its id when it is constructed, not when it is stored.
        /// </summary>
        public Guid Id { get; set; } = NewId.NextGuid();
        public string K { get; set; }
        public string S { get; set; }
    }

    public class D24 : IId
    {
        public Guid Id { get; set; } = NewId.NextGuid();
    }

    /// <summary>The send mode.</summary>
    public enum Tem
    {
        A,
        B
    }

    public class D33 : IDb
    {
        public int _id { get; set; }
        public DateTime CreateDate { get; set; }
        public Tem SendMode { get; set; }
    }

    public class Prs
    {
        public Guid Id { get; set; }
        public string S { get; set; }
    }

    public class DbObject : IDb, IDbObject
    {
        public int _id { get; set; }
        public string ObjectUrl { get; set; }
        public string PageUrl { get; set; }
        public int HttpStatusCode { get; set; }
        public string ContentType { get; set; }
        /// <summary>
        /// This field is set in memory only; the tests check that it is left out of the stored
        /// document once Scg.ConfigFilter has run.
        /// </summary>
        public string HtmlAttribute { get; set; }
    }

    /// <summary>
    /// These empty subclasses give each kind of page object its own type, and so its own LiteDB
    /// collection named after the type; the tests read collections D7 and D14.
    /// </summary>
    public class D7 : DbObject
    {
    }

    public class D8 : DbObject
    {
    }

    public class D10 : DbObject
    {
    }

    public class D14 : DbObject
    {
    }

    public class D16 : DbObject
    {
    }

    public class RequestModel
    {
        public string Cookies { get; set; }
        public string UserAgent { get; set; }
    }

    /// <summary>The translator's reply; one without error_code is a success.</summary>
    public class Re
    {
        /// <summary>
        /// A reply whose JSON has no error_code never runs this setter, so it keeps 52000.
        /// </summary>
        public int error_code { get; set; } = 52000;
        public string error_msg { get; set; }
        public List<TransResult> trans_result { get; set; }
    }

    public class TransResult
    {
        public string dst { get; set; }
    }
}
