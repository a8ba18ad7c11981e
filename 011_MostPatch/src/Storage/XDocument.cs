/*
 * Reads and writes XML files so that whitespace and formatting survive a load, patch and save
 * round trip. Load picks the text encoding first, from the given name or from what an XML reader
 * reports for the file, then parses with all whitespace kept. Save writes without reformatting
 * newlines. Any failure in either direction is rethrown as CannotLoadFile or CannotSaveFile with
 * the original exception inside.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using Talritra;

namespace Most.Patch.Storage
{
    static public class XDocument
    {
        static public System.Xml.Linq.XDocument Load(string path, string encodingName = null)
        {
            System.Xml.Linq.XDocument document;

            try
            {
                using (StreamReader reader = new StreamReader(path, Encoding.Detect(path, encodingName)))
                using (XmlTextReader xmlReader = new XmlTextReader(reader))
                {
                    xmlReader.WhitespaceHandling = WhitespaceHandling.All;
                    // With no XmlResolver, external resources that the file refers to, such as
                    // DTDs, are not fetched.
                    xmlReader.XmlResolver = null;
                    document = System.Xml.Linq.XDocument.Load(xmlReader, LoadOptions.PreserveWhitespace);
                }
            }
            catch (Exception innerException)
            {
                throw new CannotLoadFile(path, innerException);
            }

            return document;
        }

        static public void Save(System.Xml.Linq.XDocument document, string path, string encodingName = null)
        {
            try
            {
                // Newlines are written as they stand in the tree, and no XML declaration is
                // emitted. CheckCharacters false lets characters that are invalid in XML be
                // written without an error.
                XmlWriterSettings settings = new XmlWriterSettings
                {
                    CheckCharacters = false,
                    NamespaceHandling = NamespaceHandling.Default,
                    NewLineHandling = NewLineHandling.None,
                    NewLineOnAttributes = false,
                    OmitXmlDeclaration = true,
                    Encoding = Encoder.Select(encodingName)
                };

                Talritra.Storage.File.CreateDirectory(path);
                using (XmlWriter writer = XmlWriter.Create(path, settings))
                    document.Save(writer);
            }
            catch (Exception innerException)
            {
                throw new CannotSaveFile(path, innerException);
            }
        }

        /// <summary>
        /// This nested name shadows System.Text.Encoding inside the class, which is why the return
        /// type is fully qualified.
        /// </summary>
        static public class Encoding
        {
            static public System.Text.Encoding Detect(string path, string encodingName)
            {
                if (string.IsNullOrEmpty(encodingName))
                {
                    using (XmlTextReader reader = new XmlTextReader(path))
                    {
                        // The file is opened by a separate reader, and its encoding is taken only
                        // after the first node has been read; if nothing can be read, the name
                        // stays empty.
                        if (reader.Read())
                            encodingName = Encoder.Name.Select(reader.Encoding);
                    }
                }

                return Encoder.Select(encodingName);
            }
        }
    }
}
