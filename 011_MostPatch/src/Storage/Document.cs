/*
 * Loads a target XML file into a Model.Document and later writes it back to the same path. An
 * optional encoding name is used instead of detection.
 */
using Most.Patch.Model;

namespace Most.Patch.Storage
{
    static public class Document
    {
        static public Model.Document Load(string path, string encodingName = null)
        {
            var document = XDocument.Load(path, encodingName);
            return Factory.Document.Generate(path, document);
        }

        static public void Save(Model.Document document, string encodingName = null)
        {
            XDocument.Save(document.Original, document.Path, encodingName);
        }
    }
}
