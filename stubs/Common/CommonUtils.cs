// Stand-in for the platform's utility library: the salt, the program folder and query parsing.
using System;
using System.Collections.Generic;

namespace welvitec.Common.Utils
{
    public static class SysUtil
    {
        /// <summary>The salt that the stored password is encrypted with: one per machine.</summary>
        public static string BuildSalt()
        {
            return Environment.MachineName;
        }
    }

    public static class CommonUtils
    {
        public static string ExecutingPath
        {
            get { return AppDomain.CurrentDomain.BaseDirectory; }
        }

        /// <summary>"?a=1&amp;b=x%20y" → { a: "1", b: "x y" }.</summary>
        public static Dictionary<string, string> ParseQueryString(string query)
        {
            var result = new Dictionary<string, string>();
            foreach (var pair in query.TrimStart('?').Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var parts = pair.Split(new[] { '=' }, 2);
                result[Uri.UnescapeDataString(parts[0])] = parts.Length > 1 ? Uri.UnescapeDataString(parts[1].Replace('+', ' ')) : string.Empty;
            }
            return result;
        }
    }
}
