/*
 * Lists the two culture names used as localization keys.
 */
using System.Collections.Generic;

namespace Most.Configuration.Model
{
    public static class Language
	{
		public static string RU = "ru-RU";
		public static string EN = "en-EN";
		public static readonly HashSet<string> Names = new HashSet<string>
		{
			RU, EN
        };
	}
}
