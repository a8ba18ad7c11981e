using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Talritra.Extensions
{
    public static class StringExtensions
    {
        /// <summary>
        /// Parses the text in exactly the given format (invariant culture); DateTime.MinValue when
        /// it does not match.
        /// </summary>
        public static DateTime ToDateTime(this string value, string format)
        {
            return DateTime.TryParseExact(value, format, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime result)
                ? result
                : DateTime.MinValue;
        }

        /// <summary>
        /// Removes one occurrence of ending from the end of the text, if it ends with it.
        /// </summary>
        public static string TrimEnd(this string value, string ending)
        {
            if (value != null && !string.IsNullOrEmpty(ending) && value.EndsWith(ending, StringComparison.Ordinal))
                return value.Substring(0, value.Length - ending.Length);

            return value;
        }

        private static readonly Regex Email = new Regex(@"^[^@\s]+@[^@\s]+\.[^@\s]+$", RegexOptions.Compiled);

        public static bool IsEmail(this string value) => value != null && Email.IsMatch(value.Trim());
    }
}
