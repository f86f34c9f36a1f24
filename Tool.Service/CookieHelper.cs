/*
 * Turns a raw Cookie header string into a CookieContainer scoped to the URI's host. The string is
 * split on ';' into pieces, and each piece is split on '=' into a name and a value. Every cookie
 * gets path '/' and the host as its domain. A blank or whitespace-only string yields null instead
 * of an empty container.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace Tool.Service
{
    internal class CookieHelper
    {
        internal static CookieContainer ToCookieCollection(Uri uri, string cookie)
        {
            if (string.IsNullOrWhiteSpace(cookie))
            {
                return null;
            }

            var cookies = new CookieCollection();

            var domain = uri.Host;
            // RemoveEmptyEntries together with TrimEntries drops blank pieces, so 'a=1; ;b=2'
            // yields just two items.
            var split = cookie.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).ToList();
            split.ForEach(item =>
            {
                // Empty pieces are kept, so doubled or trailing "=" in a value survive the rejoin
                // below.
                var parts = item.Split(new[] { '=' }, StringSplitOptions.None).ToList();

                // A piece without '=' becomes a cookie with an empty value, e.g. 'flag' gives name
                // 'flag' and value ''.
                if (parts.Count == 1)
                {
                    var name = parts[0].Trim();
                    cookies.Add(new Cookie(name, "", "/", domain));
                }
                else if (parts.Count == 2)
                {
                    // Both the name and the value are trimmed here. With more than two parts only
                    // the name is trimmed, and the value parts are joined as they are.
                    var name = parts[0].Trim();
                    var value = parts[1].Trim();
                    cookies.Add(new Cookie(name, value, "/", domain));
                }
                else if (parts.Count > 2)
                {
                    // A value that itself holds "=" is rejoined, e.g. "t=x=y" gives name "t" and
                    // value "x=y", and "t=ab==" gives value "ab==".
                    var name = parts[0].Trim();
                    var valueParts = new List<string>();
                    for (var x = 1; x < parts.Count; x++)
                    {
                        valueParts.Add(parts[x]);
                    }
                    var value = string.Join("=", valueParts);
                    cookies.Add(new Cookie(name, value, "/", domain));
                }
            });

            var cookieContainer = new CookieContainer();
            cookieContainer.Add(cookies);
            return cookieContainer;
        }
    }
}
