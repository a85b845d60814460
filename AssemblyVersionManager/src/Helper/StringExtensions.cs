using System.Text.RegularExpressions;

namespace AssemblyVersionManager.Helper
{
    public static class StringExtensions
    {
        /// <summary>
        /// Turns a file name wildcard pattern into a regular expression matching the whole name:
        /// * stands for any run of characters, ? for exactly one, everything else is literal.
        /// </summary>
        public static string ToWildCardToRegular(this string value)
        {
            return "^" + Regex.Escape(value).Replace("\\?", ".").Replace("\\*", ".*") + "$";
        }
    }
}
