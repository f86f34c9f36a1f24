/*
 * Sends the same POST body or file upload to a list of endpoints in order and returns the result
 * of the first successful 200 response. Any failure moves on to the next endpoint. Each attempt
 * uses a fresh client, and the Try methods swallow exceptions and report them as false. Null means
 * every endpoint failed or the list was empty; a null Urls list throws when iterated.
 */
using DwrRestSharp;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Net;

namespace Tool.Service
{
    internal class MultiUrlClient
    {
        /// <summary>
        /// Earlier URLs are tried first, and a later one is reached only when every one before it
        /// fails.
        /// </summary>
        internal List<string> Urls { get; set; }

        internal MultiUrlClient(List<string> urls)
        {
            Urls = urls;
        }

        internal string PostForContent<T>(T model) where T : class
        {
            foreach (var item in Urls)
            {
                if (TryPostForContent(item, model, out var content))
                {
                    return content;
                }
            }
            return null;
        }

        private static bool TryPostForContent<T>(string url, T model, out string content) where T : class
        {
            try
            {
                // Each attempt builds a new HttpRequest with DownloadTimeout 5000 and no cookies
                // or user agent set here.
                var response = new HttpRequest(new HttpParam { DownloadTimeout = 5000 })
                    .PostHttpRequest(url, model);
                if (!response.IsSuccessful || response.StatusCode != HttpStatusCode.OK)
                {
                    content = null;
                    return false;
                }

                // A successful response can still have null or empty Content; it counts as a
                // success and stops the loop.
                content = response.Content;
                return true;
            }
            catch (Exception)
            {
                content = null;
                return false;
            }
        }

        internal byte[] PostForBytes<T>(T model) where T : class
        {
            foreach (var item in Urls)
            {
                if (TryPostForBytes(item, model, out var raw))
                {
                    return raw;
                }
            }
            return null;
        }

        private static bool TryPostForBytes<T>(string url, T model, out byte[] bytes) where T : class
        {
            try
            {
                var response = new HttpRequest(new HttpParam { DownloadTimeout = 5000 })
                    .PostHttpRequest(url, model);

                if (!response.IsSuccessful || response.StatusCode != HttpStatusCode.OK)
                {
                    bytes = null;
                    return false;
                }

                bytes = response.RawBytes;
                return true;
            }
            catch (Exception)
            {
                bytes = null;
                return false;
            }
        }

        /// <summary>
        /// Uploads the file at filePath with query value s to each endpoint in turn, returning the
        /// first 200 response body. Null means none succeeded.
        /// </summary>
        internal byte[] UploadFile(string filePath, string s)
        {
            foreach (var item in Urls)
            {
                if (TryUploadFile(item, filePath, s, out var raw))
                {
                    return raw;
                }
            }
            return null;
        }

        private static bool TryUploadFile(string url, string filePath, string s, out byte[] bytes)
        {
            try
            {
                // Uses RestClient directly rather than HttpRequest, so the 5000 timeout of the
                // other posts is not applied. The file is sent under form name '_', with s as a
                // query parameter.
                var client = new RestClient(url);
                var request = new RestRequest(Method.POST);
                request.AddQueryParameter("s", s);
                request.AddFile("_", filePath);

                var res = client.Execute(request);
                if (!res.IsSuccessful || res.StatusCode != HttpStatusCode.OK)
                {
                    bytes = null;
                    return false;
                }

                bytes = res.RawBytes;
                return true;
            }
            catch (Exception)
            {
                bytes = null;
                return false;
            }
        }
    }
}
