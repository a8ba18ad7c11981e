/*
 * Checks a file's version info, and turns version text from a file or from XML into normalized
 * form through Talritra.Version.Normalize.
 */
using System;
using System.Xml;
using System.Diagnostics;

namespace Talritra.Factory
{
    public static class Version
    {
        /// <summary>
        /// Checks product name, description and file version in that order and names the first
        /// empty one in the exception. A null model reports "?" for both arguments.
        /// </summary>
        public static void Validate(FileVersionInfo model)
        {
            if (model != null)
            {
                if (string.IsNullOrEmpty(model.ProductName))
                    throw new CannotDetectVersion(model.FileName, nameof(model.ProductName));

                if (string.IsNullOrEmpty(model.FileDescription))
                    throw new CannotDetectVersion(model.FileName, nameof(model.FileDescription));

                if (string.IsNullOrEmpty(model.FileVersion))
                    throw new CannotDetectVersion(model.FileName, nameof(model.FileVersion));
            }
            else throw new CannotDetectVersion("?", "?");
        }

        public static string Generate(FileVersionInfo model) => Talritra.Version.Normalize(model.FileVersion);
        public static string Generate(XmlNodeList xmlNodes) => Talritra.Version.Normalize(Xml.Value.Generate(xmlNodes));
        public static string Generate(XmlNode xmlNode) => Talritra.Version.Normalize(Xml.Value.Generate(xmlNode));
    }
}
