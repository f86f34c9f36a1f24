/*
 * Fetches URLs through HttpRequest.GetHttpRequest using a cookie string and a user agent, taken
 * from Ind.RequestModel or, for FetchWithCookie, from the caller. Every fetch method retries
 * itself once by recursion with times + 1, so at most two attempts are made. The retry fires on a
 * timed-out response, or for FetchBytes on any non-200 result. In the methods that catch
 * exceptions, a non-HTTP URL or a thrown exception gives the shared 404 response, and a second
 * failure gives 504. FetchWithCookie instead logs and returns null. Responses of the expected file
 * type are re-decoded when their guessed encoding differs from Go.Xy.
 */
using DwrRestSharp;
using DwrRestSharp.HtmlSheet;
using DwrUtility;
using RestSharp;
using System;
using System.Net;
using Tool.Common;
using Tool.Models;

namespace Tool.Service
{
    internal class HttpFetcher : CookieHelper
    {
        /// <summary>
        /// One 404 instance is returned by every method for rejected URLs and caught exceptions, so
        /// a change made to it by one caller is seen by all later ones.
        /// </summary>
        private static readonly IRestResponse NotFound;

        static HttpFetcher()
        {
            NotFound = new RestResponse { StatusCode = HttpStatusCode.NotFound };
        }

        /// <summary>
        /// Built on the first FetchShared call from Ind.RequestModel, with that first URL as
        /// Referer, and then reused for every later FetchShared call. The Referer therefore stays
        /// the first URL until this property is set back to null.
        /// </summary>
        internal static HttpRequest SharedRequest { get; set; }

        /// <summary>
        /// Uses the caller's cookie and user agent rather than Ind.RequestModel and has no
        /// exception handling. After two timed-out attempts it logs the URL and returns null; any
        /// other response, including a null one, is returned directly.
        /// </summary>
        internal static IRestResponse FetchWithCookie(string url, string ua, string cookie, int times = 0)
        {
            var httpParam = new HttpParam(cookie, url) { UserAgent = ua, ByteEncoding = Go.Xy };

            // E.G10 times 1000 becomes the download timeout, e.g. 30 gives 30000. Zero or a
            // negative value leaves HttpParam's own setting.
            if (E.G10 > 0)
            {
                httpParam.DownloadTimeout = E.G10 * 1000;
            }

            var response = new HttpRequest(httpParam).GetHttpRequest(url);
            if (!IsTimedOut(response))
            {
                return response;
            }
            if (times < 1)
            {
                return FetchWithCookie(url, ua, cookie, times + 1);
            }
            Loh.Log(Ea.Nt + "1: " + url);
            return null;
        }

        internal static IRestResponse FetchShared(string url, int times = 0)
        {
            if (!url.IsHttpUrl())
            {
                return NotFound;
            }
            if (SharedRequest == null)
            {
                var httpParam = new HttpParam(Ind.RequestModel.Cookies, url) { UserAgent = Ind.RequestModel.UserAgent, Referer = url, Accept = Du.Th };

                if (E.G10 > 0)
                {
                    httpParam.DownloadTimeout = E.G10 * 1000;
                }

                SharedRequest = new HttpRequest(httpParam);
            }

            try
            {
                var res = SharedRequest.GetHttpRequest(url);
                if (!IsTimedOut(res))
                {
                    // A null response gets here because IsTimedOut treats it as not timed out, and
                    // the null-conditional returns it unchanged. Only Html responses are
                    // re-decoded.
                    if (res?.GetFileType() == FileTypeEnum.Html)
                    {
                        var encoding = res.GetResponseEncodingThenGuess();
                        if (!encoding.IsEquals(Go.Xy))
                        {
                            // Content is decoded from the raw bytes with the guessed encoding, and
                            // RawBytes is replaced by its UTF-8 form so both fields agree. An
                            // unknown encoding name makes GetEncoding throw, which the catch turns
                            // into 404.
                            res.Content = System.Text.Encoding.GetEncoding(encoding).GetString(res.RawBytes);
                            res.RawBytes = System.Text.Encoding.UTF8.GetBytes(res.Content ?? "");
                        }
                    }

                    return res;
                }

                if (times < 1)
                {
                    return FetchShared(url, times + 1);
                }
                Loh.Log(Ea.Nt + "2: " + url);
                return new RestResponse { StatusCode = HttpStatusCode.GatewayTimeout };
            }
            catch (Exception)
            {
                return NotFound;
            }
        }

        /// <summary>
        /// Entry point that always starts the attempt count at 0, so callers cannot skip the retry.
        /// </summary>
        internal static IRestResponse FetchObject<T>(T model) where T : IDbObject
        {
            return FetchObject(model, 0);
        }

        private static IRestResponse FetchObject<T>(T model, int times) where T : IDbObject
        {
            if (!model.ObjectUrl.IsHttpUrl())
            {
                return NotFound;
            }
            var httpParam = new HttpParam(Ind.RequestModel.Cookies, model.ObjectUrl) { UserAgent = Ind.RequestModel.UserAgent };
            if (!model.PageUrl.IsWhiteSpace())
            {
                httpParam.Referer = model.PageUrl;
            }

            if (E.G10 > 0)
            {
                httpParam.DownloadTimeout = E.G10 * 1000;
            }

            var httpRequest = new HttpRequest(httpParam);

            try
            {
                var res = httpRequest.GetHttpRequest(model.ObjectUrl);
                // Status code and lower-cased content type are written to the model before any
                // check, so the model records them even when 404 or 504 is then returned. A null
                // response throws here and ends in the catch.
                model.HttpStatusCode = (int)res.StatusCode;
                model.ContentType = res.ContentType?.ToLower();

                if (!IsTimedOut(res))
                {
                    // Any file type other than Doc is returned as 404 even when the request
                    // succeeded.
                    if (res.GetFileType() != FileTypeEnum.Doc)
                    {
                        return NotFound;
                    }

                    var encoding = res.GetResponseEncodingThenGuess();
                    if (!encoding.IsEquals(Go.Xy))
                    {
                        res.Content = System.Text.Encoding.GetEncoding(encoding).GetString(res.RawBytes);
                        res.RawBytes = System.Text.Encoding.UTF8.GetBytes(res.Content ?? "");
                    }
                    return res;
                }

                if (times < 1)
                {
                    return FetchObject(model, times + 1);
                }

                Loh.Log(Ea.Nt + "4: " + model.ObjectUrl);
                return new RestResponse { StatusCode = HttpStatusCode.GatewayTimeout };
            }
            catch (Exception)
            {
                return NotFound;
            }
        }

        internal static IRestResponse FetchText<T>(T model, int times = 0) where T : IDbObject
        {
            if (!model.ObjectUrl.IsHttpUrl())
            {
                return NotFound;
            }
            // Accepts any media type and re-decodes only Jsp responses; other types come back
            // unchanged.
            var httpParam = new HttpParam(Ind.RequestModel.Cookies, model.ObjectUrl) { UserAgent = Ind.RequestModel.UserAgent, Accept = "*/*" };
            if (!model.PageUrl.IsWhiteSpace())
            {
                httpParam.Referer = model.PageUrl;
            }

            if (E.G10 > 0)
            {
                httpParam.DownloadTimeout = E.G10 * 1000;
            }

            var httpRequest = new HttpRequest(httpParam);

            try
            {
                var res = httpRequest.GetHttpRequest(model.ObjectUrl);

                if (!IsTimedOut(res))
                {
                    if (res?.GetFileType() == FileTypeEnum.Jsp)
                    {
                        var encoding = res.GetResponseEncodingThenGuess();
                        if (!encoding.IsEquals(Go.Xy))
                        {
                            res.Content = System.Text.Encoding.GetEncoding(encoding).GetString(res.RawBytes);
                            res.RawBytes = System.Text.Encoding.UTF8.GetBytes(res.Content ?? "");
                        }
                    }
                    return res;
                }

                if (times < 1)
                {
                    return FetchText(model, times + 1);
                }

                Loh.Log(Ea.Nt + "2: " + model.ObjectUrl);
                return new RestResponse { StatusCode = HttpStatusCode.GatewayTimeout };
            }
            catch (Exception)
            {
                return NotFound;
            }
        }

        internal static IRestResponse FetchBytes<T>(T model, int times = 0) where T : IDbObject
        {
            if (!model.ObjectUrl.IsHttpUrl())
            {
                return NotFound;
            }
            var httpParam = new HttpParam(Ind.RequestModel.Cookies, model.ObjectUrl) { UserAgent = Ind.RequestModel.UserAgent };
            if (!model.PageUrl.IsWhiteSpace())
            {
                httpParam.Referer = model.PageUrl;
            }

            if (E.G10 > 0)
            {
                httpParam.DownloadTimeout = E.G10 * 1000;
            }

            var httpRequest = new HttpRequest(httpParam);

            try
            {
                var res = httpRequest.GetHttpRequest(model.ObjectUrl);

                // Timeouts are not checked separately here: any unsuccessful or non-200 result
                // triggers the retry.
                if (res.IsSuccessful && res.StatusCode == HttpStatusCode.OK)
                {
                    // A new response carries only the 200 status and the bytes, leaving out the
                    // original's headers and content.
                    return new RestResponse { StatusCode = HttpStatusCode.OK, RawBytes = res.RawBytes };
                }

                if (times < 1)
                {
                    return FetchBytes(model, times + 1);
                }

                Loh.Log(Ea.Nt + "3: " + model.ObjectUrl);
                return new RestResponse { StatusCode = HttpStatusCode.GatewayTimeout, RawBytes = null };
            }
            catch (Exception)
            {
                return NotFound;
            }
        }

        private static bool IsTimedOut(IRestResponse response)
        {
            // A null response counts as not timed out, so callers return it instead of retrying.
            if (response == null)
            {
                return false;
            }

            return response.ResponseStatus == ResponseStatus.TimedOut;
        }
    }
}
