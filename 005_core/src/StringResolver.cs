using System.Collections.Generic;
using System.IO;

namespace HttpExecutor
{
    /// <summary>
    /// The part's string table.
    /// </summary>
    internal static class StringResolver
    {
        private static readonly Dictionary<int, string> Strings = new Dictionary<int, string>
        {
            // charset of a Content-Type header, of a meta tag; header name and value; status line; Set-Cookie name=value
            { -1651904404, @"(?i)charset\s*=\s*[""']?([\w-]+)" },
            { -1651904439, @"<meta[^>]+charset\s*=\s*[""']?([\w-]+)" },
            { -1651904469, @"^([^:\r\n]+):\s*(.*)$" },
            { -1651904511, @"^HTTP/\S+\s+(\d{3})" },
            { -1651903533, @"(?im)^set-cookie:\s*([^=;\s]+=[^;\r\n]*)" },
            { -1651903567, @"^\w+://[^/]+" },
            // settings: section, log group and key, abort group and key
            { -1651903454, "ZennoPoster" },
            { -1651903582, "Logging" },
            { -1651903576, "SaveHttpLog" },
            { -1651903472, "Http" },
            { -1651903459, "AbortOnTimeout" },
            // cookie delimiter, separator of cookies in the result, header/body separator
            { -1651903590, ";" },
            { -1651903610, "; " },
            { -1651903209, "\r\n\r\n" },
            { -1651902257, "Inner exception:" },
            // characters a file name can't hold
            { -1651900497, Path.DirectorySeparatorChar.ToString() },
            { -1651904119, "/" },
            { -1651903704, ":" },
            { -1651900521, "*" },
            { -1651900513, "?" },
            { -1651900537, "\"" },
            { -1651900529, "<" },
            { -1651902985, ">" },
            { -1651900553, "|" },
            { -1651903193, "\r" },
            { -1651903185, "\n" },
            // file name and type from the response header
            { -1651900545, "filename=" },
            { -1651900587, @"(?<=filename=)[^;\r\n]+" },
            { -1651900679, "content-type:" },
            { -1651900690, @"(?<=content-type:\s*)[\w.+-]+/[\w.+-]+" },
            { -1651900759, ".tmp" },
            { -1651900775, "." },
            { -1651900799, "_" },
            // html entities of the characters above
            { -1651900788, "&amp;" },
            { -1651900808, "&" },
            { -1651900832, "&#39;" },
            { -1651900845, "'" },
            { -1651900837, "&gt;" },
            { -1651900858, "&quot;" },
            { -1651900877, "&lt;" },
        };

        public static string GetString(int id) => Strings[id];
    }
}
