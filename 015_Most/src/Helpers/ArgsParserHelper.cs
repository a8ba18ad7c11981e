using System;

namespace Most.Helpers
{
    public static class ArgsParserHelper
    {
        /// <summary>
        /// The prefix match ignores case, e.g. "/version:1.2" gives "1.2". The /TRACE switch is left
        /// to CommandLineHelper. Any other argument becomes cacheUrl, and the last one wins.
        /// </summary>
        public static void Parse(string[] arguments, out string cacheUrl, out string preferredVersion)
        {
            cacheUrl = preferredVersion = null;

            foreach (var argument in arguments)
            {
                if(argument.ToUpper().StartsWith(PreferredVersionFormat))
                    preferredVersion = argument.Substring(PreferredVersionFormat.Length);
                else if (!string.Equals(argument, Talritra.Helpers.CommandLineHelper.TraceArgument, StringComparison.OrdinalIgnoreCase))
                    cacheUrl = argument;
            }
        }
        
        
       public const string PreferredVersionFormat = "/VERSION:";
    }
}
