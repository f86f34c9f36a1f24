using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Newtonsoft.Json;
using StandIn;
using Tool.Common;
using Tool.Models;
using Tool.Service;
using Xunit;

namespace Tool.Tests
{
    /// <summary>The stand-in server, started once on 127.0.0.1 with the sample pages.</summary>
    public class StandInFixture : IDisposable
    {
        public const string AppId = "app1";
        public const string Key = "secret";
        private readonly WebApplication _app;

        public StandInFixture()
        {
            // A free port is found first so that the server can be given a fixed URL.
            Url = "http://127.0.0.1:" + ServiceTests.FreePort();
            // The pages folder next to the test binaries is the web root, and the app id and key
            // are the ones the translate endpoint checks signs with.
            _app = StandInServer.Build(new[] { "--urls", Url, "--root", Path.Combine(AppContext.BaseDirectory, "pages"), "--appid", AppId, "--key", Key });
            // Wait blocks until the server listens; it is started once per test class and stopped
            // in Dispose.
            _app.StartAsync().Wait();
        }

        public string Url { get; }

        public void Dispose() => _app.StopAsync().Wait();
    }

    public class ServiceTests : IClassFixture<StandInFixture>
    {
        private readonly string _url;

        public ServiceTests(StandInFixture fixture)
        {
            _url = fixture.Url;
            // G10 is in seconds, so fetches time out after 2 s, well under the slow helper's 4.5 s
            // sleep.
            E.G10 = 2;
            Ind.RequestModel = new RequestModel { UserAgent = "test-agent" };
        }

        internal static int FreePort()
        {
            // Port 0 makes the OS choose a free port, and the listener is stopped at once to
            // release it for the caller.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>A test's own server: answers each request with the handler; counts the requests.</summary>
        private sealed class Helper : IDisposable
        {
            private readonly HttpListener _listener = new HttpListener();
            public int Count;

            public Helper(Func<HttpListenerContext, int, string> handler)
            {
                Url = "http://127.0.0.1:" + FreePort() + "/";
                _listener.Prefixes.Add(Url);
                _listener.Start();
                Task.Run(async () =>
                {
                    while (_listener.IsListening)
                    {
                        var context = await _listener.GetContextAsync();
                        // Count is raised before the handler runs, so n is the 1-based number of
                        // this request.
                        var n = Interlocked.Increment(ref Count);
                        // Each request runs on its own task, so a sleeping handler does not stop
                        // the loop from taking the next request.
                        _ = Task.Run(() =>
                        {
                            // Errors while answering, for example after the client gave up, are
                            // ignored.
                            try
                            {
                                var body = Encoding.UTF8.GetBytes(handler(context, n) ?? "");
                                context.Response.OutputStream.Write(body);
                                context.Response.Close();
                            }
                            catch (Exception)
                            {
                            }
                        });
                    }
                });
            }

            public string Url { get; }

            /// <summary>
            /// Closing the listener ends the accept loop.
            /// </summary>
            public void Dispose() => _listener.Close();
        }

        [Fact]
        public void CookieStringBecomesCookiesForTheHost()
        {
            var uri = new Uri("http://example.test/a/b");
            // Each pair splits at its first '=', so values keep later '=' signs, a name without
            // '=' gets an empty value, and the empty trailing entry is skipped.
            var cookies = CookieHelper.ToCookieCollection(uri, "a=1; t=x=y; tok=ab==; flag; ").GetCookies(uri);
            Assert.Equal(("1", "x=y", "ab==", ""), (cookies["a"].Value, cookies["t"].Value, cookies["tok"].Value, cookies["flag"].Value));
            // A blank cookie string gives null, not an empty collection.
            Assert.Null(CookieHelper.ToCookieCollection(uri, " "));
        }

        [Fact]
        public void FetchWithCookieSendsCookieAndAgentAndGivesNullAfterTwoTimeouts()
        {
            string seen = null;
            using (var page = new Helper((c, n) => { seen = c.Request.Headers["Cookie"] + "|" + c.Request.UserAgent; return "page"; }))
                Assert.Equal("page", HttpFetcher.FetchWithCookie(page.Url, "ua1", "s=42").Content);
            Assert.Equal("s=42|ua1", seen);

            using var slow = new Helper((c, n) => { Thread.Sleep(4500); return "late"; });
            // The handler sleeps 4.5 s against the 2 s timeout, so both tries time out and the
            // result is null.
            Assert.Null(HttpFetcher.FetchWithCookie(slow.Url, "ua1", "s=42"));
            // Two requests reached the server: the first try and one retry.
            Assert.Equal(2, slow.Count);
        }

        [Fact]
        public void FetchSharedDecodesAGbkPageToUtf8()
        {
            var res = HttpFetcher.FetchShared(_url + "/gbk.html");
            Assert.Equal(HttpStatusCode.OK, res.StatusCode);
            // gbk.html is served GBK-encoded, and the Chinese title comes back as readable text.
            Assert.Contains("<title>中文页面</title>", res.Content);
            // RawBytes are the UTF-8 bytes of the decoded text, not the GBK bytes that were
            // served.
            Assert.Equal(Encoding.UTF8.GetBytes(res.Content), res.RawBytes);
            Assert.Contains("Sample page", HttpFetcher.FetchShared(_url + "/index.html").Content);
            // A non-HTTP URL is not fetched and gives a NotFound result.
            Assert.Equal(HttpStatusCode.NotFound, HttpFetcher.FetchShared("ftp://127.0.0.1/x").StatusCode);
        }

        [Fact]
        public void FetchObjectGivesDocumentsAndRecordsStatusAndType()
        {
            var doc = new D7 { ObjectUrl = _url + "/note.txt", PageUrl = _url + "/index.html" };
            Assert.Equal("A plain text document.\n", HttpFetcher.FetchObject(doc).Content);
            // The fetch records the status and content type on the object it was given.
            Assert.Equal((200, "text/plain"), (doc.HttpStatusCode, doc.ContentType));

            var image = new D8 { ObjectUrl = _url + "/logo.png" };
            // An image is refused with NotFound, but its 200 status and image/png type are still
            // recorded.
            Assert.Equal(HttpStatusCode.NotFound, HttpFetcher.FetchObject(image).StatusCode);
            Assert.Equal((200, "image/png"), (image.HttpStatusCode, image.ContentType));
            // An HTML page fetched through a D8 is refused as well.
            Assert.Equal(HttpStatusCode.NotFound, HttpFetcher.FetchObject(new D8 { ObjectUrl = _url + "/index.html" }).StatusCode);
        }

        [Fact]
        public void FetchTextGivesScriptText()
        {
            Assert.Equal("var greeting = \"hello\";\n", HttpFetcher.FetchText(new D10 { ObjectUrl = _url + "/app.js" }).Content);
        }

        [Fact]
        public void FetchBytesGivesBytesAndRetriesOnceThenGatewayTimeout()
        {
            var bytes = HttpFetcher.FetchBytes(new D14 { ObjectUrl = _url + "/logo.png" });
            // The bytes equal the file served from disk.
            Assert.Equal(File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "pages", "logo.png")), bytes.RawBytes);

            using var missing = new Helper((c, n) => { c.Response.StatusCode = 404; return null; });
            var res = HttpFetcher.FetchBytes(new D14 { ObjectUrl = missing.Url + "gone.png" });
            // A 404 gets one retry, so two requests, and the result then carries GatewayTimeout as
            // its status.
            Assert.Equal((HttpStatusCode.GatewayTimeout, 2), (res.StatusCode, missing.Count));
        }

        [Fact]
        public void MultiUrlClientTakesTheFirstLiveEndpoint()
        {
            // Nothing listens on this released port, so that endpoint fails and the client moves
            // on.
            var dead = "http://127.0.0.1:" + FreePort() + "/api";
            var client = new MultiUrlClient(new List<string> { dead, _url + "/api" });
            var model = new RequestModel { Cookies = "c", UserAgent = "u" };
            Assert.Equal("u", JsonConvert.DeserializeObject<RequestModel>(client.PostForContent(model)).UserAgent);
            Assert.Equal("c", JsonConvert.DeserializeObject<RequestModel>(Encoding.UTF8.GetString(client.PostForBytes(model))).Cookies);

            var file = Path.GetTempFileName();
            File.WriteAllBytes(file, new byte[] { 1, 2, 3 });
            Assert.Equal(new byte[] { 1, 2, 3 }, client.UploadFile(file, "s1"));

            var none = new MultiUrlClient(new List<string> { dead });
            // With no live endpoint, all three calls give null.
            Assert.Null(none.PostForContent(model));
            Assert.Null(none.PostForBytes(model));
            Assert.Null(none.UploadFile(file, "s1"));
        }

        [Fact]
        public void TranslatorSignsRetries52001AndIsDisabledByAFailedFirstCall()
        {
            Ro.Dt = _url + "/translate";
            Assert.True(new Translator(StandInFixture.AppId, StandInFixture.Key).TryTranslate("hello big world", out var msg, out var result));
            Assert.Equal(("world big hello", null), (result, msg));

            Assert.False(new Translator(StandInFixture.AppId, "wrong").TryTranslate("hi", out msg, out result));
            // On failure the input text is returned as the result, and msg starts with the Ro.Xe
            // prefix.
            Assert.Equal("hi", result);
            Assert.StartsWith(Ro.Xe, msg);

            using (var busy = new Helper((c, n) => n < 3 ? "{\"error_code\":\"52001\"}" : "{\"trans_result\":[{\"dst\":\"ok\"}]}"))
            {
                Ro.Dt = busy.Url;
                Assert.True(new Translator("a", "b").TryTranslate("x", out msg, out result));
                // Requests 1 and 2 answer 52001 and the third succeeds, so the translator kept
                // retrying for three requests.
                Assert.Equal(("ok", 3), (result, busy.Count));
            }

            // Availability is fixed by the first completed call of the process.
            typeof(Translator).GetProperty("Available", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            Ro.Dt = _url + "/translate";
            Assert.False(new Translator(StandInFixture.AppId, "wrong").TryTranslate("hi", out var first, out _));
            // After a failed first call, even the right key fails, with the same message and the
            // input text as the result.
            Assert.False(new Translator(StandInFixture.AppId, StandInFixture.Key).TryTranslate("hi", out msg, out result));
            Assert.Equal(("hi", first), (result, msg));
        }
    }
}
