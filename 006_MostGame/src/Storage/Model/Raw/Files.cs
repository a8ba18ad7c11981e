using Talritra;
using System;
using Most.Game.Model.Raw;
using System.Collections.Generic;
using System.IO;
using Talritra.Factory;
using File = Most.Game.Model.Raw.File;
using Path = Talritra.Factory.Path;
using Exception = System.Exception;

namespace Most.Game.Storage.Model.Raw
{
    public static class Files
    {
        /// <summary>
        /// Lists every file under the folder, recursively, with its size; on any error it returns
        /// what was gathered so far.
        /// </summary>
        public static List<File> Deserialize(string path)
        {
            var rawModels = new List<File>();
            try
            {   //The info will be used only to get the EnumerateFiles operator
                var directoryInfo = new DirectoryInfo(path);
                foreach (var fileInfo in directoryInfo.EnumerateFiles("*", SearchOption.AllDirectories))
                {
                    // Names are made relative by cutting off the folder's full name, so a relative
                    // or normalized path works too.
                    var relativeFileName = Path.Normalize(fileInfo.FullName.Remove(0, directoryInfo.FullName.Length));
                    rawModels.Add(new File
                    {
                        Name = relativeFileName,
                        Size = fileInfo.Length
                    });
                }
            }
            catch (Exception exception)
            {
                Logger.Log(new Exception(path, exception));
            }

            return rawModels;
        }
    }
}
