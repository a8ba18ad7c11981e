using System;
using System.Linq;

namespace Talritra.Helpers
{
    /// <summary>
    /// Reads switches from the program's command line ("/NAME", any case).
    /// </summary>
    public static class CommandLineHelper
    {
        public const string TraceArgument = "/TRACE";

        /// <summary>
        /// Read once: the command line does not change while the program runs.
        /// </summary>
        public static bool IsTraceEnabled { get; } = Contains(TraceArgument);

        public static bool Contains(string argument)
        {
            return Environment.GetCommandLineArgs().Skip(1).Any(value => string.Equals(value, argument, StringComparison.OrdinalIgnoreCase));
        }
    }
}
