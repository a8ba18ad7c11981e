/*
 * Collects the executables found under one base path, one candidate for each (folder, file name)
 * pair, in the order the pairs are given.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Talritra.Model;

namespace Talritra.Storage
{
    public static class Executables
    {
        public static Model.Executables Load(string path, IEnumerable<KeyValuePair<string, string>> folders)
        {
            Model.Executables executables = new Model.Executables();
            Logger.Log("[Executables][Load] " + path);
            // A pair whose file is missing is skipped, and a file whose load throws is skipped
            // silently by the empty catch.
            foreach (KeyValuePair<string, string> folder in folders)
            {
                try
                {
                    string folderName = folder.Key;
                    string fileName = folder.Value;
                    string fullPath = Factory.Path.Combine(path, folderName, fileName);
                    if (File.Exists(fullPath))
                    {
                        Model.Executable executable = Executable.Load(fullPath);
                        // The first executable found sets the collection's path, subfolder and
                        // version fields, so folder order decides which file describes the set;
                        // among the game's folders, bin64 comes before the base folder.
                        if (executables.Count == 0)
                        {
                            executables.Path = path;
                            executables.SubPath = folderName;
                            executables.Version = executable.Version;
                            executables.ProductVersion = executable.VersionInfo.ProductVersion;
                            executables.VersionInfo = executable.VersionInfo;
                        }

                        executables.Add(executable);
                    }
                }
                catch
                {
                }
            }

            return executables;
        }
    }
}
