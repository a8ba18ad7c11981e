/*
 * Logs exceptions to the console and to an optional writer, and keeps running metrics of what was
 * logged. The public Log prefixes the message, writes it with a timestamp, walks the exception
 * chain, then folds the exception into Metrics. Clear resets those metrics.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;

namespace Talritra.Logging
{
    public static class Exception
    {
        public static void Clear() => Metrics = Factory.Exception.Metrics.Generate();
        public static void Log(StreamWriter stream, string message, System.Exception exception)
        {
            if (exception != null)
            {
                message = "[Exception] " + message;

                // The console gets the message even when stream is null, while Timestamp.Log
                // writes nothing in that case.
                Console.WriteLine(message);

                Timestamp.Log(stream, message);
                Log(stream, exception);

                Metrics = Factory.Exception.Metrics.Add(Metrics, exception);
            }
        }
        private static void Log(StreamWriter stream, System.Exception exception)
        {
            while (exception != null)
            {
                var message = Factory.Exception.Message.Generate(exception);

                Console.WriteLine(message);

                if (stream != null)
                    stream.WriteLine(message);

                // An aggregate's inner exceptions are logged recursively and the walk stops there,
                // so the first inner one is not logged again through InnerException.
                if (exception is AggregateException aggregateException)
                {
                    foreach (var innerException in aggregateException.InnerExceptions)
                        Log(stream, innerException);
                    break;
                }
                else exception = exception.InnerException;
            }
        }
        public static Metrics Metrics { get; private set; } = Factory.Exception.Metrics.Generate();
    }
}
