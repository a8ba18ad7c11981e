/*
 * Implements every ILogger overload as an empty method, so every message passed to it is discarded
 * without any output or error.
 */
using Talritra.Interfaces;
using System;
using System.Text;

namespace Most.UI.Services
{
    public class NullLogger : ILogger
    {
        public void Log(string message) { }
        public void DebugLog(string message) { }
        public void Log(string[] messages) { }
        public void Log(Exception exception) { }
        public void Log(string message, Exception exception) { }
        public void Log(byte[] data, Encoding encoding) { }
    }
}
