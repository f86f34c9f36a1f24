using System;
using System.IO;
using LiteDB;
using Tool.Models;

namespace Tool.Common
{
    /// <summary>Settings the caller sets.</summary>
    public static class E
    {
        /// <summary>The data folder, ending in a separator: the start of every database path.</summary>
        public static string D5 { get; set; } = "data" + Path.DirectorySeparatorChar;

        /// <summary>The download timeout in seconds; 0 keeps the default.</summary>
        public static int G10 { get; set; }
    }

    /// <summary>The current task, set by the caller.</summary>
    public static class Ind
    {
        /// <summary>The current save folder under the data folder.</summary>
        public static string TempSaveDir { get; set; } = "save";

        public static RequestModel RequestModel { get; set; } = new RequestModel();
    }

    public static class Sn
    {
        public const string Rm = "/dm.db";
    }

    public static class Eb
    {
        public const string Bg = "/dt.db";
    }

    public static class Qk
    {
        public const string Df = "du.db";
        public const string Fx = "km.db";
        /// <summary>The field name of D33's send mode.</summary>
        public const string Ne = nameof(D33.SendMode);
    }

    public static class Wa
    {
        public const string Bx = "res";
    }

    public static class Du
    {
        public const string Fu = ".db";
        public const string Tp = "sc.db";
        /// <summary>The Accept header of a shared page fetch.</summary>
        public const string Th = "text/html,application/xhtml+xml,application/xml;q=0.9,*/*;q=0.8";
    }

    public static class Go
    {
        /// <summary>The target encoding's name.</summary>
        public const string Xy = "utf-8";
    }

    public static class Ea
    {
        public const string Nt = "Timeout ";
    }

    public static class Ro
    {
        public const string Td = "tsl.db";
        public const string Xe = "Translator: ";

        /// <summary>The translate endpoint's URL.</summary>
        public static string Dt { get; set; } = "http://127.0.0.1:5000/translate";

        public const string Rm = "q";
        public const string El = "from";
        public const string Mh = "to";
        public const string Ed = "appid";
        public const string Uk = "salt";
        public const string Js = "sign";
    }

    public static class Loh
    {
        /// <summary>Writes the message and exception to the program's log, the standard error stream.</summary>
        public static void Log(string message, Exception e = null)
        {
            Console.Error.WriteLine(e == null ? message : message + Environment.NewLine + e);
        }
    }

    public static class Cks
    {
        /// <summary>Run before entities are mapped: enums are stored as integers.</summary>
        public static void All()
        {
            BsonMapper.Global.EnumAsInteger = true;
        }
    }
}
