/*
 * Checks that text in Valve's KeyValues format loads into nested items that a dotted key path can
 * reach.
 */
using Xunit;
using Vdf = ValveDataFormat;

namespace Talritra.Tests
{
    public class ValveDataFormatTests
    {
        [Fact]
        public void NestedSectionsAreParsedAndFoundByDottedPath()
        {
            // Load takes the file as separate lines, each brace on its own line.
            var items = Vdf.Storage.Item.Load(new[]
            {
                "\"libraryfolders\"",
                "{",
                "\t\"0\"",
                "\t{",
                "\t\t\"path\"\t\t\"C:\\\\Steam\"",
                "\t\t\"apps\"",
                "\t\t{",
                "\t\t\t\"552990\"\t\t\"123\"",
                "\t\t}",
                "\t}",
                "}",
            });

            Assert.Equal("123", Vdf.Factory.Item.Find(items, "libraryfolders.0.apps.552990").Value);
            // The expected value keeps both backslashes, so escape sequences are not collapsed.
            Assert.Equal("C:\\\\Steam", Vdf.Factory.Item.Find(items, "libraryfolders.0.path").Value);
            // A path through a missing section gives null rather than an exception.
            Assert.Null(Vdf.Factory.Item.Find(items, "libraryfolders.1.path"));
        }
    }
}
