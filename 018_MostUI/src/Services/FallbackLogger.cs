/*
 * Appends each log call as a time-stamped line to fallback.log in the given data folder, for use
 * when the main logger could not be created. The cause of that failure is written once, as the
 * first entry, in the constructor.
 */
using System;
using System.IO;
using Talritra.Interfaces;
using System.Text;
using Talritra.Helpers;

namespace Most.UI.Services {
    public class FallbackLogger : ILogger {
        private readonly string _logPath;
        private readonly Exception _rootCause;

        public FallbackLogger(string dataPath, Exception rootCause) {
            this._logPath = Path.Combine(dataPath, "fallback.log");
            this._rootCause = rootCause;
            Log($"[FALLBACK] AppLogger не инициализирован: {rootCause}");
        }


        public void Log(string message) {
            // Each call opens, appends to and closes the file. Any I/O error is swallowed, so
            // logging never throws, but a message may be lost. The stamp holds only hours, minutes
            // and seconds, with no date.
            try { File.AppendAllText(_logPath, $"[{DateTime.Now:HH:mm:ss}] {message}{Environment.NewLine}"); } catch { }
        }

        /// <summary>
        /// Пишет только при включённой трассировке
        /// </summary>
        public void DebugLog(string message)
        {
            if (CommandLineHelper.IsTraceEnabled)
            {
                // With a null exception, the two-argument overload writes "[Debug]text: " with
                // nothing after the colon.
                Log("[Debug]" + message, null);
            }
        }

        public void Log(string[] messages) {
            foreach ( var msg in messages ) Log(msg);
        }

        public void Log(Exception exception) { Log(exception.ToString()); }

        public void Log(string message, Exception exception) { Log($"{message}: {exception}"); }

        public void Log(byte[] data, Encoding encoding) {
            // A null encoding writes the "[binary data]" placeholder instead of the content; null
            // data with a real encoding throws from GetString.
            var text = encoding?.GetString(data) ?? "[binary data]";
            Log(text);
        }
    }
}
