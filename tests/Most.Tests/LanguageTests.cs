/*
 * Loads the Russian and Belarusian resource dictionaries from the Resources folder of the test
 * output and checks that they match. Both must have the same set of keys, and for each key both
 * texts must use the same set of numbered placeholders.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Xunit;

namespace Most.Tests
{
    /// <summary>
    /// App.InitializeApplication offers both dictionaries; Language swaps one for the other and
    /// Talritra.Resources.Format fills the texts with the code's values.
    /// </summary>
    public class LanguageTests
    {
        private static readonly XNamespace Xaml = "http://schemas.microsoft.com/winfx/2006/xaml";

        private static Dictionary<string, string> Load(string fileName)
        {
            // Each child of the root element is one entry, keyed by its x:Key attribute; a
            // duplicate key makes ToDictionary throw.
            return XDocument.Load(Path.Combine(System.AppContext.BaseDirectory, "Resources", fileName))
                .Root.Elements()
                .ToDictionary(element => (string)element.Attribute(Xaml + "Key"), element => element.Value);
        }

        private static string Placeholders(string text)
        {
            // Placeholders are compared as a sorted set without repeats, so their order and
            // repetition may differ: "{1} of {0} {0}" gives "{0},{1}".
            return string.Join(",", Regex.Matches(text, @"\{\d+\}").Select(match => match.Value).Distinct().OrderBy(value => value));
        }

        [Fact]
        public void Both_languages_hold_the_same_keys_with_the_same_placeholders()
        {
            var russian = Load("lang.ru-RU.xaml");
            var belarusian = Load("lang.be-BY.xaml");

            Assert.Equal(russian.Keys.OrderBy(key => key), belarusian.Keys.OrderBy(key => key));
            Assert.All(russian, pair => Assert.Equal(Placeholders(pair.Value), Placeholders(belarusian[pair.Key])));
        }
    }
}
