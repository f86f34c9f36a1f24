// Stand-in for the maker's DwrRestSharp library (not served): request settings and GET/POST over RestSharp 106,
// and the HtmlSheet helpers that read a response's file type and charset.
using System;
using System.Text;
using System.Text.RegularExpressions;
using RestSharp;

namespace DwrRestSharp
{
    public class HttpParam
    {
        public HttpParam()
        {
        }

        public HttpParam(string cookie, string url)
        {
            Cookie = cookie;
        }

        public string Cookie { get; set; }
        public string UserAgent { get; set; }
        public string Referer { get; set; }
        public string Accept { get; set; }
        /// <summary>The name of the encoding of request bodies.</summary>
        public string ByteEncoding { get; set; }
        /// <summary>Milliseconds.</summary>
        public int DownloadTimeout { get; set; } = 30000;
    }

    public class HttpRequest
    {
        private readonly HttpParam _param;

        public HttpRequest(HttpParam param)
        {
            _param = param;
        }

        public IRestResponse GetHttpRequest(string url)
        {
            return Execute(url, new RestRequest(Method.GET));
        }

        public IRestResponse PostHttpRequest<T>(string url, T model)
        {
            var request = new RestRequest(Method.POST);
            request.AddJsonBody(model);
            return Execute(url, request);
        }

        private IRestResponse Execute(string url, RestRequest request)
        {
            var client = new RestClient(url) { Timeout = _param.DownloadTimeout };
            if (_param.UserAgent != null)
                client.UserAgent = _param.UserAgent;
            if (!string.IsNullOrWhiteSpace(_param.ByteEncoding))
                client.Encoding = Encoding.GetEncoding(_param.ByteEncoding);
            if (!string.IsNullOrWhiteSpace(_param.Referer))
                request.AddHeader("Referer", _param.Referer);
            if (!string.IsNullOrWhiteSpace(_param.Accept))
                request.AddHeader("Accept", _param.Accept);
            foreach (var pair in (_param.Cookie ?? "").Split(';', StringSplitOptions.RemoveEmptyEntries))
            {
                var at = pair.IndexOf('=');
                var name = (at < 0 ? pair : pair.Substring(0, at)).Trim();
                if (name.Length > 0)
                    request.AddCookie(name, at < 0 ? "" : pair.Substring(at + 1).Trim());
            }
            return client.Execute(request);
        }
    }
}

namespace DwrRestSharp.HtmlSheet
{
    public enum FileTypeEnum
    {
        Other,
        Html,
        Doc,
        Jsp
    }

    public static class ResponseExtensions
    {
        static ResponseExtensions()
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        }

        public static FileTypeEnum GetFileType(this IRestResponse response)
        {
            var type = (response.ContentType ?? "").ToLower();
            if (type.Contains("text/html"))
                return FileTypeEnum.Html;
            if (type.Contains("javascript") || type.Contains("json"))
                return FileTypeEnum.Jsp;
            if (type.StartsWith("text/") || type.Contains("xml"))
                return FileTypeEnum.Doc;
            return FileTypeEnum.Other;
        }

        /// <summary>The charset of the Content-Type, else of the HTML meta tag, else a guess from the bytes.</summary>
        public static string GetResponseEncodingThenGuess(this IRestResponse response)
        {
            var charset = Regex.Match(response.ContentType ?? "", @"charset\s*=\s*[""']?([\w-]+)", RegexOptions.IgnoreCase);
            if (charset.Success)
                return charset.Groups[1].Value;
            var bytes = response.RawBytes ?? new byte[0];
            var head = Encoding.ASCII.GetString(bytes, 0, Math.Min(bytes.Length, 2048));
            var meta = Regex.Match(head, @"<meta[^>]+charset\s*=\s*[""']?([\w-]+)", RegexOptions.IgnoreCase);
            if (meta.Success)
                return meta.Groups[1].Value;
            try
            {
                new UTF8Encoding(false, true).GetString(bytes);
                return "utf-8";
            }
            catch (ArgumentException)
            {
                return "gbk";
            }
        }
    }
}
