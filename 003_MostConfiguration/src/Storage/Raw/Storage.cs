/*
 * Builds every path used by the configuration cache and offers small file and folder helpers for
 * it. Storage.Path is the base that every path is built on. The ".Cache" folder sits under it and
 * holds the .lock file, the index, one folder per version, Shared/Video and Videos, while
 * ".Upgrade" sits beside it. Cache.File and Cache.Folder take paths relative to the cache folder.
 * Names listed as technical are hidden when written or created, and are the ones Clear deals with
 * specially.
 */
using System.Linq;

namespace Most.Configuration.Storage.Raw
{
    public static class Storage
    {
        static Storage()
        {
            // Starts as an empty string until a caller sets it.
            Path = string.Empty;
        }

        /// <summary>
        /// Every path below is built on this value, so changing it moves the cache and the upgrade
        /// folder together.
        /// </summary>
        public static string Path { get; set; }

        /// <summary>
        /// All Combine overloads put Path in front of their arguments before passing them to
        /// Talritra.Factory.Path.Combine.
        /// </summary>
        public static string Combine(string path1) => Talritra.Factory.Path.Combine(Path, path1);

        public static string Combine(string path1, string path2) => Talritra.Factory.Path.Combine(Path, path1, path2);

        public static string Combine(string path1, string path2, string path3) => Talritra.Factory.Path.Combine(Path, path1, path2, path3);

        public static string Combine(string path1, string path2, string path3, string path4) => Talritra.Factory.Path.Combine(Path, path1, path2, path3, path4);

        public static string Combine(string path1, string path2, string path3, string path4, string path5) => Talritra.Factory.Path.Combine(Path, path1, path2, path3, path4, path5);

        public static string Combine(string path1, string path2, string path3, string path4, string path5, string path6) => Talritra.Factory.Path.Combine(Path, path1, path2, path3, path4, path5, path6);

        public static string Combine(string path1, string path2, string path3, string path4, string path5, string path6, string path7) => Talritra.Factory.Path.Combine(Path, path1, path2, path3, path4, path5, path6, path7);

        public static class Cache
        {
            public const string Name = ".Cache";

            /// <summary>
            /// The cache folder path, &lt;Path&gt;/.Cache.
            /// </summary>
            public static string Path { get => Storage.Combine(Name); }

            public static string Combine(string path1) => Storage.Combine(Name, path1);

            public static string Combine(string path1, string path2) => Storage.Combine(Name, path1, path2);

            public static string Combine(string path1, string path2, string path3) => Storage.Combine(Name, path1, path2, path3);

            public static string Combine(string path1, string path2, string path3, string path4) => Storage.Combine(Name, path1, path2, path3, path4);

            public static string Combine(string path1, string path2, string path3, string path4, string path5) => Storage.Combine(Name, path1, path2, path3, path4, path5);

            public static string Combine(string path1, string path2, string path3, string path4, string path5, string path6) => Storage.Combine(Name, path1, path2, path3, path4, path5, path6);

            /// <summary>
            /// Create runs first because Directory.GetFiles and GetDirectories throw when the cache
            /// folder does not exist. Files in the cache root are cleared before the subfolders.
            /// </summary>
            public static void Clear()
            {
                Create();
                File.Clear();
                Folder.Clear();
            }

            /// <summary>
            /// Passes null as the relative path. Because TechnicalFolders contains null and
            /// Path.GetFileName(null) returns null, the cache folder itself is hidden when it is
            /// created.
            /// </summary>
            public static string Create() => Folder.Create(null);

            public static class Locker
            {
                public const string Name = ".lock";

                /// <summary>
                /// The lock is represented only by a ".lock" file in the cache root.
                /// </summary>
                public static bool IsLocked => Cache.File.Exists(Name);

                /// <summary>
                /// Returns false if the cache is already locked, without touching the existing
                /// file.
                /// </summary>
                public static bool Lock() => !IsLocked && Cache.File.Create(Name);

                /// <summary>
                /// Returns whatever Remove reports for the ".lock" file.
                /// </summary>
                public static bool Unlock() => Cache.File.Remove(Name);
            }

            public static class Shared
            {
                public const string Name = "Shared";


                public static string Path { get => Talritra.Factory.Path.Combine(Cache.Path, Name); }

                public static class Video
                {
                    public const string OpenerVideoName = "MK.mp4";
                    public const string Name = "Video";

                    public static string Path { get => Talritra.Factory.Path.Combine(Shared.Path, Name); }

                    /// <summary>
                    /// Resolves to &lt;cache&gt;/Shared/Video/MK.mp4.
                    /// </summary>
                    public static string OpenerVideoPath => Talritra.Factory.Path.Combine(Path, OpenerVideoName);
                }
            }

            public static class Videos
            {
                public const string Name = "Videos";

                public static string Path { get => Talritra.Factory.Path.Combine(Cache.Path, Name); }

                /// <summary>
                /// The total size in bytes of every file under Videos, including files in
                /// subfolders. Returns 0 when the folder is missing or when enumerating it throws.
                /// </summary>
                public static long Size
                {
                    get
                    {
                        try
                        {
                            var directoryInfo = new System.IO.DirectoryInfo(Path);
                            if(!directoryInfo.Exists)
                            {
                                return 0;
                            }
                            return directoryInfo.EnumerateFiles("*.*", System.IO.SearchOption.AllDirectories).Sum(f => f.Length);
                        }
                        catch
                        {
                            return 0;
                        }
                    }
                }

                public static void Init()
                {
                    System.IO.Directory.CreateDirectory(Path);
                }

                /// <summary>
                /// Deletes the Videos folder and everything in it. Any error, including the folder
                /// not existing, is ignored.
                /// </summary>
                public static void Purge()
                {
                    try
                    {
                        System.IO.Directory.Delete(Path, true);
                    }
                    catch
                    {

                    }
                }
            }

            public static class File
            {
                public static string AbsolutePath(string relativePath) => Cache.Combine(relativePath);

                /// <summary>
                /// Ensures the hidden cache folder exists before Talritra creates the parent
                /// folders. The returned value is used directly as the file path to write.
                /// </summary>
                public static string CreateDirectory(string relativePath)
                {
                    Cache.Create();
                    return Talritra.Storage.File.CreateDirectory(AbsolutePath(relativePath));
                }

                public static bool Exists(string relativePath) => Talritra.Storage.File.Exists(AbsolutePath(relativePath));

                /// <summary>
                /// Only files directly in the cache root are removed, passed by name. This includes
                /// ".lock", so clearing also unlocks the cache.
                /// </summary>
                public static void Clear()
                {
                    var paths = System.IO.Directory.GetFiles(Raw.Storage.Cache.Path);
                    foreach (var path in paths)
                    {
                        Remove(System.IO.Path.GetFileName(path));
                    }
                }

                public static bool Create(string relativePath) => Talritra.Storage.File.Create(AbsolutePath(relativePath));

                public static bool Remove(string relativePath) => Talritra.Storage.File.Remove(AbsolutePath(relativePath));

                public static void Hide(string relativePath)
                {
                    // The check uses only the file name, so a name like ".Additions" counts as
                    // technical under any version folder.
                    if(IsTechnical(relativePath))
                    {
                        Talritra.Storage.File.Hide(AbsolutePath(relativePath));
                    }
                }

                public static bool IsTechnical(string relativePath) => TechnicalFiles.Contains(System.IO.Path.GetFileName(relativePath));

                /// <summary>
                /// ".Transactions" and ".Updates" are literal names here, so they must match the
                /// names their writers use, or those files would not be hidden or cleared.
                /// </summary>
                public static System.Collections.Generic.HashSet<string> TechnicalFiles = new System.Collections.Generic.HashSet<string>
                {
                    Raw.Configurations.FileName,
                    Raw.Configuration.FileName,
                    Raw.Localizations.FileName,
                    ".Transactions",
                    Raw.Additions.FileName,
                    ".Updates",
                };
            }

            public static class Folder
            {
                /// <summary>
                /// null stands for the cache root itself, as used by Cache.Create; "Shared" is the
                /// only named technical folder.
                /// </summary>
                private static System.Collections.Generic.HashSet<string> TechnicalFolders = new System.Collections.Generic.HashSet<string>
                {
                    null,
                    Shared.Name
                };

                /// <summary>
                /// Only the last path segment is compared against the set.
                /// </summary>
                public static bool IsTechnical(string relativePath)
                    => TechnicalFolders.Contains(System.IO.Path.GetFileName(relativePath));

                public static string AbsolutePath(string relativePath)
                    => Cache.Combine(relativePath);

                public static bool Exists(string relativePath = null)
                    => Talritra.Storage.Folder.Exists(AbsolutePath(relativePath));

                /// <summary>
                /// A non-technical folder is deleted with all its contents, while a technical
                /// folder only loses files with technical names. For example, .Cache/2.0 and
                /// .Cache/Videos are removed entirely, but .Cache/Shared/Video/MK.mp4 is kept.
                /// </summary>
                public static void Clear()
                {
                    var paths = System.IO.Directory.GetDirectories(Raw.Storage.Cache.Path);

                    foreach (var path in paths)
                    {
                        var name = System.IO.Path.GetFileName(path);

                        if (IsTechnical(name))
                        {
                            foreach(var fileName in Raw.Storage.Cache.File.TechnicalFiles)
                            {
                                Raw.Storage.Cache.File.Remove(Talritra.Factory.Path.Combine(name, fileName));
                            }
                        }
                        else
                        {
                            Remove(name);
                        }
                    }
                }

                /// <summary>
                /// The folder is created and, if technical, hidden only when it does not exist yet.
                /// The absolute path is returned in both cases.
                /// </summary>
                public static string Create(string relativePath = null)
                {
                    if (!Exists(relativePath))
                    {
                        Talritra.Storage.Folder.Create(AbsolutePath(relativePath));
                        Hide(relativePath);
                    }

                    return AbsolutePath(relativePath);
                }

                public static void Remove(string relativePath = null)
                {
                    Talritra.Storage.Folder.Remove(AbsolutePath(relativePath));
                }

                public static void Hide(string relativePath = null)
                {
                    if(IsTechnical(relativePath))
                    {
                        Talritra.Storage.Folder.Hide(AbsolutePath(relativePath));
                    }
                }
            }
        }

        /// <summary>
        /// The ".Upgrade" folder sits beside .Cache under Storage.Path, not inside the cache.
        /// </summary>
        public static class Upgrade
        {
            public const string Name = ".Upgrade";


            public static string Path { get => Combine(); }

            /// <summary>
            /// A failed delete is logged as CannotDeleteFolder and not rethrown.
            /// </summary>
            public static void Clear()
            {
                try
                {
                    Talritra.Storage.Folder.Remove(Path);
                }
                catch (System.Exception exception)
                {
                    Talritra.Logger.Log(new Talritra.CannotDeleteFolder(Path, exception));
                }
            }

            public static string Combine() => Storage.Combine(Name);

            public static string Combine(string path1)
                => Storage.Combine(Name, path1);
        }
    }
}
