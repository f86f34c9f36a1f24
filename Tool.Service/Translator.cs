/*
 * Translates text through a signed form POST and returns the first translated segment, falling
 * back to the input text on any failure. Each request carries a salt taken from the current ticks
 * and a signature computed with ToMd5 over AppId, text, salt and SecretKey. The result of the
 * first completed call decides, for all instances, whether later calls reach the network at all.
 * Failures pass through Fail, which logs the message and sets msg.
 */
using DwrUtility;
using Newtonsoft.Json;
using RestSharp;
using System;
using Tool.Common;
using Tool.Models;

namespace Tool.Service
{
    internal class Translator
    {
        private string AppId { get; }
        private string SecretKey { get; }

        internal Translator(string appId, string secretKey)
        {
            AppId = appId;
            SecretKey = secretKey;
        }

        /// <summary>
        /// Shared by every instance: it is null until a first call returns, then true or false.
        /// Once it is false, TryTranslate skips the request and returns Msg with the original text.
        /// </summary>
        private static bool? Available { get; set; }

        private static string Msg { get; set; }

        internal bool TryTranslate(string text, out string msg, out string result, string from = "en", string to = "zh")
        {
            if (Available == false)
            {
                msg = Msg;
                result = text;
                return false;
            }
            try
            {
                var ok = Request(text, from, to, 1, out result, out msg);
                // Only the first call that returns sets Available. An exception skips this step,
                // so the next call tries again.
                if (Available == null)
                {
                    if (!ok)
                    {
                        Msg = msg;
                    }
                    Available = ok;
                }
                return ok;
            }
            catch (Exception e)
            {
                result = text;
                return Fail("请求报错", out msg, e);
            }
        }

        private bool Request(string text, string from, string to, int attempt, out string result, out string msg)
        {
            var salt = DateTime.Now.Ticks.ToString();
            // The signature is the lower-cased ToMd5 of AppId, text, salt and SecretKey
            // concatenated in that order.
            var sign = (AppId + text + salt + SecretKey).ToMd5().ToLower();
            var client = new RestClient { UserAgent = null };
            client.ConfigureWebRequest(req => { req.Accept = "text/html;charset=UTF-8"; });
            var request = new RestRequest(Ro.Dt, Method.POST);
            request.AddParameter(Ro.Rm, text);
            request.AddParameter(Ro.El, from);
            request.AddParameter(Ro.Mh, to);
            request.AddParameter(Ro.Ed, AppId);
            request.AddParameter(Ro.Uk, salt);
            request.AddParameter(Ro.Js, sign);
            var res = client.Execute(request);
            if (!res.IsSuccessful || res.Content.IsWhiteSpace())
            {
                result = text;
                return Fail("请求错误", out msg);
            }
            try
            {
                var obj = JsonConvert.DeserializeObject<Re>(res.Content);
                if (obj == null)
                {
                    result = text;
                    return Fail("对象为空", out msg);
                }
                // Any error_code other than 52000 ends in failure, unless the 52001 retry below
                // succeeds.
                if (obj.error_code != 52000)
                {
                    // 52001 is retried. With attempt starting at 1, this allows at most four attempts
                    // in total: 1, 2, 3 and 4.
                    if (obj.error_code == 52001)
                    {
                        attempt++;
                        if (attempt < 5)
                        {
                            // Each retry builds a fresh salt and signature, since Request
                            // recomputes them on entry.
                            return Request(text, from, to, attempt, out result, out msg);
                        }
                    }
                    result = text;
                    return Fail(string.Format("错误码{0}，{1}", obj.error_code, obj.error_msg), out msg);
                }
                if (obj.trans_result == null || obj.trans_result.Count == 0)
                {
                    result = text;
                    return Fail("没有值", out msg);
                }
                msg = null;
                // Only the first element of trans_result is used; any later segments are ignored.
                result = obj.trans_result[0].dst;
                return true;
            }
            catch (Exception e)
            {
                result = text;
                return Fail("报错了", out msg, e);
            }
        }

        private static bool Fail(string message, out string msg, Exception exception = null)
        {
            // Prefixes Ro.Xe to the message and logs it with any exception. It always returns
            // false, so callers can return its result directly.
            msg = Ro.Xe + message;
            Loh.Log(msg, exception);
            return false;
        }
    }
}
