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
        /// <summary>
        /// Returns the last dotted part of the cluster version, or null on any failure. For
        /// example, "0.12.5" gives "5".
        /// </summary>
        public static string GetInstalledVersionName(string path)
        {
            try
            {
                var xmlDocument = new XmlDocument();

                xmlDocument.Load(@"https://csis.example/csis/wowsru/");

                return xmlDocument
                    .SelectSingleNode(@"/cluster/version").InnerText
                    .Split('.')
                    .LastOrDefault();
            }
            catch (System.Exception exception)
            {
                Logger.Log("Ошибка при получении версии клиента", exception);
                return null;
            }
        }
    }
}
