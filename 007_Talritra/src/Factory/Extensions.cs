/*
 * Builds the extensions model for a game folder: the path is normalized and the version folder
 * name comes from the cluster version document. That document is the XML loaded from
 * Talritra.CSIS.Address, and its /cluster/version node is both parsed into a full version and
 * split for the folder name.
 */
using System;
using System.Linq;
using System.Xml;
using Talritra.Model;

namespace Talritra.Factory
{
    public static class Extensions
    {
        public static Talritra.Model.Extensions Generate(string path) => new Model.Extensions
        {
            Path = Path.Normalize(path),
            VersionFolderName = GetInstalledVersionName(path)
        };
        public static string GetInstalledVersionName(string path) => GetInstalledVersionName(path, out _);

        /// <summary>
        /// Also gives the whole cluster version (Version.Zero on failure).
        /// </summary>
        public static string GetInstalledVersionName(string path, out System.Version version)
        {
            // Preset so that callers see Version.Zero whenever loading or parsing fails.
            version = Talritra.Version.Zero;
            try
            {
                var xmlDocument = new XmlDocument();

                xmlDocument.Load(Talritra.CSIS.Address);

                var text = xmlDocument
                    .SelectSingleNode(@"/cluster/version").InnerText;

                version = Talritra.Version.CSIS.Generate(text);

                // The folder name is the last dot-separated segment, e.g. a version text of 1.2.3
                // gives 3.
                return text
                    .Split('.')
                    .LastOrDefault();
            }
            catch (System.Exception exception)
            {
                // Any failure is logged and yields null, including a missing node, whose InnerText
                // access throws.
                Logger.Log("Ошибка при получении версии клиента", exception);
                return null;
            }
        }
    }
}
