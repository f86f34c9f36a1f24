// Stand-in server on this machine for what the back end talks to over HTTP and cannot reach here:
// the web pages it fetches (GET: the files of the folder --root, typed by extension), the translate API
// (POST /translate: form fields q, from, to, appid, salt, sign; sign is the lowercase hex MD5 of
// appid + q + salt + key, with --appid and --key), and the program's own endpoints that MultiUrlClient
// posts to (any other POST: the JSON body, or an uploaded file's bytes, sent back as received).
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.FileProviders;

namespace StandIn
{
    public static class StandInServer
    {
        public static void Main(string[] args)
        {
            Build(args).Run();
        }

        /// <summary>Args as on the command line: --urls, --root, --appid, --key.</summary>
        public static WebApplication Build(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            var app = builder.Build();
            var root = Path.GetFullPath(app.Configuration["root"] ?? "pages");
            var appId = app.Configuration["appid"];
            var key = app.Configuration["key"];

            app.UseStaticFiles(new StaticFileOptions
            {
                FileProvider = new PhysicalFileProvider(root),
                ServeUnknownFileTypes = true
            });
            app.UseRouting();

            app.MapPost("/translate", (HttpRequest request) =>
            {
                var form = request.Form;
                string q = form["q"], salt = form["salt"], sign = form["sign"];
                var expected = Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(appId + q + salt + key))).ToLower();
                if (form["appid"] != appId)
                    return Results.Json(new { error_code = "52003", error_msg = "UNAUTHORIZED USER" });
                if (sign != expected)
                    return Results.Json(new { error_code = "54001", error_msg = "Invalid Sign" });
                var dst = string.Join(" ", q.Split(' ').Reverse());
                return Results.Json(new { from = form["from"].ToString(), to = form["to"].ToString(), trans_result = new[] { new { src = q, dst } } });
            });

            app.MapPost("/{**path}", async (HttpRequest request) =>
            {
                if (request.HasFormContentType && request.Form.Files.Count > 0)
                {
                    var file = request.Form.Files[0];
                    using var stream = new MemoryStream();
                    await file.CopyToAsync(stream);
                    return Results.Bytes(stream.ToArray(), "application/octet-stream");
                }
                using var reader = new StreamReader(request.Body);
                return Results.Text(await reader.ReadToEndAsync(), request.ContentType);
            });
            return app;
        }
    }
}
