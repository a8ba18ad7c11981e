/*
 * Normalizes paths to forward-slash form without leading or trailing separators or spaces, and
 * builds comparison, combining and splitting on top of that. Every Combine overload replaces nulls
 * with empty strings before calling System.IO.Path.Combine, then normalizes the result. CommonPart
 * splits two normalized paths at the end of their shared character prefix.
 */
using System;
using System.IO;
using System.Xml;
using System.Runtime.CompilerServices;

namespace Talritra.Factory
{
    public static class Path
    {
        public static readonly char[] Slashes = Resources.Slashes;

        /// <summary>
        /// Characters stripped from both ends of a path.
        /// </summary>
        private static readonly char[] Trims = new[] { System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar, ' ' };

        public static string Normalize(string path)
        {
            if (path != null)
            {
                // On Windows, " C:\Games\ " becomes "C:/Games". Leading separators are trimmed as
                // well, so a rooted path such as /data loses its leading slash.
                path = path.Trim(Trims).Replace(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar);

                // A bare drive left by trimming, e.g. "C:\" reduced to "C:", gets a slash back as
                // "C:/" so that it still names the drive root.
                if (path.Length > 0 && path[path.Length - 1] == System.IO.Path.VolumeSeparatorChar)
                    path += System.IO.Path.AltDirectorySeparatorChar;
            }
            return path;
        }

        public static bool Equals(string path1, string path2)
        {
            // Ordinal, case-sensitive comparison of the normalized forms: "a\b\" equals "a/b", but
            // "A/b" does not.
            return Normalize(path1) == Normalize(path2);
        }

        public static string Combine(string path1, string path2) => Normalize(System.IO.Path.Combine(path1 ?? string.Empty, path2 ?? string.Empty));
        public static string Combine(string path1, string path2, string path3) => Normalize(System.IO.Path.Combine(path1 ?? string.Empty, path2 ?? string.Empty, path3 ?? string.Empty));
        public static string Combine(string path1, string path2, string path3, string path4) => Normalize(System.IO.Path.Combine(path1 ?? string.Empty, path2 ?? string.Empty, path3 ?? string.Empty, path4 ?? string.Empty));
        public static string Combine(params string[] paths)
        {
            // Nulls are replaced in the passed array itself; System.IO.Path.Combine would reject
            // them.
            for (int i = 0; i < paths.Length; i++)
                paths[i] = paths[i] ?? string.Empty;

            return Normalize(System.IO.Path.Combine(paths));
        }

        public static string Generate(XmlNode xmlNode) => Normalize(Factory.Xml.Value.Generate(xmlNode));

        public static class CommonPart
        {
            /// <summary>
            /// Returns the length of the shared prefix, or 0 when either string is null or empty.
            /// The shorter string is walked so that indexing into the longer one stays in range;
            /// e.g. "games/a" and "games/b" give 6.
            /// </summary>
            public static int CountIdenticalCharacters(string value1, string value2)
            {
                int index = 0;

                if (string.IsNullOrEmpty(value1)) return index;
                if (string.IsNullOrEmpty(value2)) return index;

                if (value1.Length > value2.Length)
                {
                    var temp = value1;
                    value1 = value2;
                    value2 = temp;
                }

                foreach (var character in value1)
                {
                    if (character != value2[index]) break;
                    index++;
                }
                return index;
            }

            public static Model.CommonPart Select(string value1, string value2)
            {
                value1 = Factory.Path.Normalize(value1);
                value2 = Factory.Path.Normalize(value2);

                // The split is by characters, not whole segments: "C:/Games/World" and
                // "C:/Games/Words" share "C:/Games/Wor", leaving "ld" and "ds".
                var index = CountIdenticalCharacters(value1, value2);

                return new Model.CommonPart
                {
                    Common = Factory.Path.Normalize(value1.Substring(0, index)),
                    First = Factory.Path.Normalize(value1.Remove(0, index)),
                    Secondary = Factory.Path.Normalize(value2.Remove(0, index))
                };
            }
        }
    }
}
