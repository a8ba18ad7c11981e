/*
 * Wraps another ILogger and adds the "[AppAutoUpdate] " prefix to text messages before forwarding
 * them. Exception-only and byte-array entries are passed on unchanged.
 */
using Talritra.Helpers;
using Talritra.Interfaces;
using System;
using System.Text;

namespace Most.UI.Services
{
    public class ApplicationAutoUpdateServiceLogger : ILogger
    {
        private readonly ILogger _baseLogger;

        public ApplicationAutoUpdateServiceLogger(ILogger baseLogger)
        {
            _baseLogger = baseLogger ?? throw new ArgumentNullException(nameof(baseLogger));
        }

        public void Log(string message)
        {
            _baseLogger.Log($"[AppAutoUpdate] {message}");
        }

        public void DebugLog(string message)
        {
            if (CommandLineHelper.IsTraceEnabled)
            {
                // Goes through the two-argument overload with a null exception, so the text
                // reaches the base logger as "[AppAutoUpdate] [Debug]…", and only when trace is
                // enabled on the command line.
                Log("[Debug]" + message, null);
            }
        }

        public void Log(string[] messages)
        {
            // Builds a new array and leaves the caller's array unchanged; a null messages argument
            // throws NullReferenceException here.
            var prefixed = new string[messages.Length];
            for (int i = 0; i < messages.Length; i++)
                prefixed[i] = $"[AppAutoUpdate] {messages[i]}";
            _baseLogger.Log(prefixed);
        }

        public void Log(Exception exception)
        {
            _baseLogger.Log(exception);
        }

        public void Log(string message, Exception exception)
        {
            _baseLogger.Log($"[AppAutoUpdate] {message}", exception);
        }

        public void Log(byte[] data, Encoding encoding)
        {
            _baseLogger.Log(data, encoding);
        }
    }
}
