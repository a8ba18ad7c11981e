/*
 * Builds a Model.Executable from a file path. The path is normalized, a missing file raises
 * FileNotFound, and the file's version resource fills the version fields while the file name and
 * normalized directory are split off.
 */
using System.Diagnostics;
using System.IO;

using Talritra.Model;

namespace Talritra.Storage
{
    public static class Executable
    {
        public static Model.Executable Load(string path, string fileName)
        {
            return Load(Factory.Path.Combine(path, fileName));
        }

        public static Model.Executable Load(string path)
        {
            path = Factory.Path.Normalize(path);

            Logger.Log("[Executable][Load]" + path);

            if (!File.Exists(path))
            {
                throw new FileNotFound(path);
            }

            FileVersionInfo fileVersionInfo = FileVersionInfo.GetVersionInfo(path);
            Model.Executable executable = new Model.Executable
            {
                VersionInfo = fileVersionInfo,
                Version = Factory.Version.Generate(fileVersionInfo),
                FileName = Path.GetFileName(path),
                Path = Factory.Path.Normalize(Path.GetDirectoryName(path)),
            };

            return executable;
        }
    }
}
