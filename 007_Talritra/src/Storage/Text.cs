using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Talritra.Storage
{
    public static class Text
    {
        /// <summary>
        /// Finds &lt;tag&gt;value&lt;/tag&gt; for each tag in the file's text, without parsing it as XML
        /// (the file need not be well formed). The first occurrence wins; values are trimmed, and
        /// tags not found are left out.
        /// </summary>
        public static Dictionary<string, string> Load(string path, IEnumerable<string> tags)
        {
            Dictionary<string, string> values = new Dictionary<string, string>();
            string text = System.IO.File.ReadAllText(path);

            foreach (string tag in tags)
            {
                Match match = Regex.Match(text, $"<{Regex.Escape(tag)}>(.*?)</{Regex.Escape(tag)}>", RegexOptions.Singleline);

                if (match.Success)
                    values[tag] = match.Groups[1].Value.Trim();
            }

            return values;
        }
    }
}
