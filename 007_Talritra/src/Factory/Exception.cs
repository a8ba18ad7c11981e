namespace Talritra.Factory
{
    public static class Exception
    {
        public static class Metrics
        {
            public static Logging.Metrics Generate() => new Logging.Metrics(0, 0);

            /// <summary>
            /// One more exception: the count grows by one and the exception's type hash is folded
            /// into the combined hash, so the same exceptions give the same hash.
            /// </summary>
            public static Logging.Metrics Add(Logging.Metrics metrics, System.Exception exception)
                => new Logging.Metrics(metrics.Count + 1, unchecked(metrics.HashCode * 31 + HashCode.Generate(exception)));
        }

        public static class Message
        {
            /// <summary>
            /// One exception without its inner ones: type, message and stack trace.
            /// </summary>
            public static string Generate(System.Exception exception)
                => $"{exception.GetType().FullName}: {exception.Message}{System.Environment.NewLine}{exception.StackTrace}".TrimEnd();
        }
    }
}
