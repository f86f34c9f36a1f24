// Stand-in for the maker's DwrUtility library (not served): only the members this back end calls.
using System;
using System.Data.SqlTypes;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace DwrUtility
{
    public static class StringExtensions
    {
        /// <summary>Creates the folder of a file path.</summary>
        public static void CreateDirByFilePath(this string filePath)
        {
            var dir = Path.GetDirectoryName(Path.GetFullPath(filePath));
            if (!string.IsNullOrEmpty(dir))
                Directory.CreateDirectory(dir);
        }

        public static bool IsHttpUrl(this string url)
        {
            return Uri.TryCreate(url, UriKind.Absolute, out var uri)
                   && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
        }

        public static bool IsWhiteSpace(this string s)
        {
            return string.IsNullOrWhiteSpace(s);
        }

        public static bool IsEquals(this string a, string b)
        {
            return a != null && b != null && string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
        }

        public static string ToMd5(this string s)
        {
            return Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(s))).ToLower();
        }

        public static SqlGuid ToSqlGuid(this Guid guid)
        {
            return new SqlGuid(guid);
        }
    }

    public static class FileHelper
    {
        /// <summary>Deletes a file; a failure is thrown only when throwOnError is set.</summary>
        public static void DeleteFile(string path, bool throwOnError)
        {
            try
            {
                File.Delete(path);
            }
            catch (Exception) when (!throwOnError)
            {
            }
        }
    }
}
