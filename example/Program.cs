using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Tool.Common;
using Tool.DataAccess;
using Tool.Models;
using Tool.Service;

namespace Tool.Example
{
    /// <summary>
    /// Does the caller's part with the back end's classes.
    /// Args: the stand-in server's address, the translate app id and key, the text to translate.
    /// </summary>
    internal static class Program
    {
        private static void Main(string[] args)
        {
            var server = args[0].TrimEnd('/');
            // Every database path starts with E.D5, so a fresh temp folder keeps runs apart. It
            // and TempSaveDir must be set before any data class is built.
            E.D5 = Directory.CreateTempSubdirectory("tool-example").FullName + Path.DirectorySeparatorChar;
            Ind.TempSaveDir = "task1";
            Scg.ConfigFilter();

            var dm = new DmDa();
            dm.InsertBulk(new List<D33>
            {
                new D33 { SendMode = Tem.A, CreateDate = DateTime.Now.AddDays(-1) },
                new D33 { SendMode = Tem.B, CreateDate = DateTime.Now },
                new D33 { SendMode = Tem.A, CreateDate = DateTime.Now }
            });
            // The three rows get ids 1 to 3; only #1 and #3 have mode A.
            Console.WriteLine("send mode A, newest first: " + string.Join(", ", dm.GetListByTypeEnum(Tem.A).Select(p => $"#{p._id} {p.CreateDate:yyyy-MM-dd HH:mm}")));

            var kaMi = new KaMiDa();
            Console.WriteLine("card key stored: " + kaMi.AddKaMi("card-key-1", "salt-1"));
            var key = kaMi.GetKaMi();
            Console.WriteLine($"card key: {key?.K} (salt {key?.S})");

            var page = HttpFetcher.FetchShared(server + "/gbk.html");
            Console.WriteLine($"page: {(int)page.StatusCode} {Regex.Match(page.Content ?? "", "<title>(.*?)</title>").Groups[1].Value}");

            var client = new MultiUrlClient(new List<string> { "http://127.0.0.1:1/api", server + "/api" });
            Console.WriteLine("posted: " + client.PostForContent(new RequestModel { Cookies = "a=1", UserAgent = "example" }));

            Ro.Dt = server + "/translate";
            var ok = new Translator(args[1], args[2]).TryTranslate(args[3], out var msg, out var result);
            Console.WriteLine(ok ? "translated: " + result : "not translated: " + msg);
        }
    }
}
