using System.IO;

namespace Talritra.Storage
{
    /// <summary>
    /// File operations that accept null or missing paths where callers probe first.
    /// </summary>
    public static class File
    {
        public static bool Exists(string path) => !string.IsNullOrEmpty(path) && System.IO.File.Exists(path);

        public static long Size(string path) => new FileInfo(path).Length;

        /// <summary>
        /// Creates the folder the file goes into and returns the file path unchanged.
        /// </summary>
        public static string CreateDirectory(string path)
        {
            string folder = System.IO.Path.GetDirectoryName(path);

            if (!string.IsNullOrEmpty(folder))
                Directory.CreateDirectory(folder);

            return path;
        }

        /// <summary>
        /// Creates an empty file (and its folder) unless it exists; true when the file is there.
        /// </summary>
        public static bool Create(string path)
        {
            if (!Exists(path))
            {
                CreateDirectory(path);
                using (System.IO.File.Create(path))
                {
                }
            }
            return Exists(path);
        }

        /// <summary>
        /// Removes a file even when it is read-only or hidden; false when there was nothing to
        /// remove.
        /// </summary>
        public static bool Remove(string path)
        {
            if (!Exists(path))
                return false;

            System.IO.File.SetAttributes(path, FileAttributes.Normal);
            System.IO.File.Delete(path);
            return true;
        }

        /// <summary>
        /// Overwrites the target and creates its folder.
        /// </summary>
        public static void Copy(string from, string to)
        {
            CreateDirectory(to);
            Remove(to);
            System.IO.File.Copy(from, to);
        }

        /// <summary>
        /// Replaces the target and creates its folder; the message tells the move in the debug log.
        /// </summary>
        public static void Move(string from, string to, string message = null)
        {
            if (!string.IsNullOrEmpty(message))
                Logger.DebugLog(message);

            CreateDirectory(to);
            Remove(to);
            System.IO.File.Move(from, to);
        }

        public static void Rename(string from, string to) => Move(from, to);

        public static void Hide(string path)
        {
            if (Exists(path))
                System.IO.File.SetAttributes(path, System.IO.File.GetAttributes(path) | FileAttributes.Hidden);
        }
    }
}
