/*
 * Folder helpers that accept null, empty or missing paths: Create, Remove, Clear and Hide check
 * Exists first, and ClearByRemoveAndCreate goes through Remove and Create. Remove calls
 * Backups.MakeDirectoryWritable on the tree before the recursive delete. Clear reuses File.Remove
 * and Remove for each entry, so one failure is logged and reported rather than stopping the rest.
 */
using System.Collections.Generic;
using System.IO;

namespace Talritra.Storage
{
    public static class Folder
    {
        public static bool Exists(string path) => !string.IsNullOrEmpty(path) && Directory.Exists(path);

        public static void Create(string path)
        {
            if (!Exists(path))
                Directory.CreateDirectory(path);
        }

        /// <summary>
        /// Removes the folder with everything in it, read-only entries included.
        /// </summary>
        public static void Remove(string path)
        {
            if (Exists(path))
            {
                Backups.MakeDirectoryWritable(path);
                // The true flag deletes the contents too; without it a non-empty folder throws.
                Directory.Delete(path, true);
            }
        }

        /// <summary>
        /// Empties the folder and keeps it; returns the entries that could not be removed.
        /// </summary>
        public static List<string> Clear(string path)
        {
            List<string> uncleared = new List<string>();

            if (Exists(path))
            {
                // Files go first, then subfolders; a failing entry is logged, its path is
                // collected, and the loop continues.
                foreach (string file in Directory.GetFiles(path))
                {
                    try
                    {
                        File.Remove(file);
                    }
                    catch (System.Exception exception)
                    {
                        Logger.Log(exception);
                        uncleared.Add(file);
                    }
                }

                foreach (string folder in Directory.GetDirectories(path))
                {
                    try
                    {
                        Remove(folder);
                    }
                    catch (System.Exception exception)
                    {
                        Logger.Log(exception);
                        uncleared.Add(folder);
                    }
                }
            }

            return uncleared;
        }

        /// <summary>
        /// Unlike Clear, this lets an exception from Remove propagate, and Create is then not
        /// reached.
        /// </summary>
        public static void ClearByRemoveAndCreate(string path)
        {
            Remove(path);
            Create(path);
        }

        public static void Hide(string path)
        {
            if (Exists(path))
            {
                DirectoryInfo information = new DirectoryInfo(path);
                // Or-ing keeps every attribute already set and adds Hidden.
                information.Attributes |= FileAttributes.Hidden;
            }
        }
    }
}
