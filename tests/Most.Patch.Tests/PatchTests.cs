/*
 * Tests the patch engine on XML: XDocument entries are parsed into patches, each patch is applied
 * to a target document, and the result is checked as text. Parse wraps XElement fragments in a
 * patch of one document. Apply builds the target from a string, patches it and serializes it
 * without formatting. The file test runs the storage path end to end in windows-1251, which needs
 * the code-pages provider that the constructor registers.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace Most.Patch.Tests
{
    public class PatchTests : IDisposable
    {
        /// <summary>
        /// Each test instance gets its own temporary folder, which Dispose deletes with its
        /// contents.
        /// </summary>
        private readonly string folder = Directory.CreateDirectory(
            Path.Combine(Path.GetTempPath(), "most-patch-" + Guid.NewGuid().ToString("N"))).FullName;

        /// <summary>
        /// On .NET Core, windows-1251 is available only after this provider is registered;
        /// GetEncoding fails without it.
        /// </summary>
        public PatchTests() => Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

        public void Dispose() => Directory.Delete(folder, true);

        /// <summary>
        /// Single requires the wrapper to yield exactly one patch; whitespace is preserved so
        /// payload text nodes reach the patch as written.
        /// </summary>
        private static Model.Patch Parse(string xElements) =>
            Factory.Patches.Generate("patch.xml", System.Xml.Linq.XDocument.Parse(
                $"<XDocuments><XDocument From=\"a\" To=\"a\">{xElements}</XDocument></XDocuments>",
                System.Xml.Linq.LoadOptions.PreserveWhitespace)).Single();

        private static string Apply(string target, string xElements)
        {
            var document = Factory.Document.Generate("target.xml", System.Xml.Linq.XDocument.Parse(target));
            Engine.Patch(document, Parse(xElements));
            // The output has no indentation, so expected strings can be compared exactly.
            return document.Original.ToString(System.Xml.Linq.SaveOptions.DisableFormatting);
        }

        [Fact]
        public void PatchFileIsAppliedAndSavedInItsEncoding()
        {
            var target = Path.Combine(folder, "engine_config.xml");
            var patchPath = Path.Combine(folder, "patch.xml");
            var cp1251 = Encoding.GetEncoding("windows-1251");
            // The target is written in windows-1251 while the patch file is UTF-8; the patch's
            // Encoding attribute names what the target is loaded and saved with.
            File.WriteAllText(target,
                "<root><gui scale=\"1\" old=\"x\" path=\"res/gui\"><item>Старый</item></gui></root>", cp1251);
            File.WriteAllText(patchPath,
                "<XDocuments><XDocument From=\"engine_config.xml\" To=\"engine_config.xml\" Encoding=\"windows-1251\">" +
                "<XElement XPath=\"root/gui\">" +
                "<XAttribute><Add XPath=\"mod\" Value=\"Мод\"/><Remove XPath=\"old\"/><Replace XPath=\"path\" From=\"res\" To=\"res_mods\"/></XAttribute>" +
                "<Remove XPath=\"item\"/><Add><item>Новый</item></Add>" +
                "</XElement></XDocument></XDocuments>", Encoding.UTF8);

            var patches = Storage.Patches.Load(patchPath);
            foreach (var patch in patches)
            {
                var document = Storage.Document.Load(target, patch.Encoding);
                Engine.Patch(document, patch);
                Storage.Document.Save(document, patch.Encoding);
            }

            // old is removed, res in path becomes res_mods, mod is added last, and the item text
            // is replaced by a Remove followed by an Add.
            Assert.Equal(
                "<root><gui scale=\"1\" path=\"res_mods/gui\" mod=\"Мод\"><item>Новый</item></gui></root>",
                File.ReadAllText(target, cp1251));
        }

        /// <summary>
        /// Without Position the payload goes last among the children of the match; First puts it
        /// first; Before and After put it next to the matched element.
        /// </summary>
        [Theory]
        [InlineData("a", "", "<a><b /><c /><n /></a>")]
        [InlineData("a", " Position=\"First\"", "<a><n /><b /><c /></a>")]
        [InlineData("a/b", " Position=\"Before\"", "<a><n /><b /><c /></a>")]
        [InlineData("a/b", " Position=\"After\"", "<a><b /><n /><c /></a>")]
        public void AddPutsThePayloadWherePositionSays(string xPath, string position, string expected)
        {
            Assert.Equal(expected,
                Apply("<a><b /><c /></a>", $"<XElement XPath=\"{xPath}\"><Add{position}><n /></Add></XElement>"));
        }

        [Theory]
        // The payload is compared with the existing children whether or not it starts with
        // whitespace.
        [InlineData("<Add Unique=\"true\"><b /></Add>", "<a><b /></a>")]
        [InlineData("<Add Unique=\"true\">\n  <b /></Add>", "<a><b /></a>")]
        [InlineData("<Add Unique=\"true\"><c /></Add>", "<a><b /><c /></a>")]
        [InlineData("<Add><b /></Add>", "<a><b /><b /></a>")]
        public void UniqueAddSkipsAnElementAlreadyThere(string add, string expected)
        {
            // A unique Add skips an equal b, appends a different c, and a plain Add duplicates b.
            Assert.Equal(expected, Apply("<a><b /></a>", $"<XElement XPath=\"a\">{add}</XElement>"));
        }

        [Fact]
        public void IfExistSkipsAMissingElementOrAttribute()
        {
            // Without IfExist these throw XElementsNotFound / NullReferenceException; the message
            // lookup of the former touches WPF (Talritra.Resources.Message), so it is not run here.
            const string target = "<a><b x=\"1\" /></a>";

            // The output must equal the input: the missing element gets no Add, and the missing
            // attribute y is not replaced.
            Assert.Equal(target, Apply(target,
                "<XElement XPath=\"a/missing\" IfExist=\"true\"><Add><n /></Add></XElement>" +
                "<XElement XPath=\"a/b\"><XAttribute><Replace XPath=\"y\" From=\"1\" To=\"2\" IfExist=\"true\"/></XAttribute></XElement>"));
        }
    }
}
