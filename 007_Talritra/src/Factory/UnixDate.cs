/*
 * Converts a DateTime to whole seconds since the Unix epoch in UTC, truncating any fraction toward
 * zero.
 */
using System;
using System.Runtime.CompilerServices;

namespace Talritra.Factory
{
    public static class UnixDate
    {
        public static DateTime UnixFirstDate = new DateTime(1970, 01, 01, 00, 00, 00, DateTimeKind.Utc);
        public static long Generate(this DateTime dateTime) => (long)(dateTime.ToUniversalTime() - UnixFirstDate).TotalSeconds;
    }
}
