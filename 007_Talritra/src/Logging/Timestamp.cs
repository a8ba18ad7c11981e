/*
 * Prefixes a message with the current UTC date and time and writes it, or does nothing without a
 * writer. The date and time formats follow the current culture.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;

namespace Talritra.Logging
{
    public static class Timestamp
    {
        public static void Log(StreamWriter stream, string message)
        {
            if (stream != null)
            {
                var timestamp = DateTime.UtcNow;

                stream.WriteLine($"[{timestamp.ToShortDateString()} {timestamp.ToLongTimeString()}] {message}");
            }
        }
    }
}
