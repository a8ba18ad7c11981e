/*
 * Turns a parsed patch file into a Model.Patches list. The encoding is read from the document, and
 * every XDocument element under the XDocuments root becomes one Patch, in file order.
 */
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;
using Talritra;

namespace Most.Patch.Factory
{
    static public class Patches
    {
        static public Model.Patches Generate(string path, XDocument document)
        {
            var container = new Model.Patches
            {
                Encoding = Encoder.Name.Select(document),
                Path = path,
                Original = document
            };

            foreach (XElement element in Select(path, document))
                container.Add(Patch.Generate(element));

            return container;
        }

        static private System.Collections.Generic.IEnumerable<XElement> Select(string path, XDocument document)
        {
            string query = $"{Model.Patches.XDocumentsName}/{Model.Patches.XDocumentName}";

            var result = document.XPathSelectElements(query);
            // A file without any such element is rejected with XElementsNotFound.
            if ((result?.Count() ?? 0) == 0)
                throw new XElementsNotFound(query, path);

            return result;
        }
    }
}
