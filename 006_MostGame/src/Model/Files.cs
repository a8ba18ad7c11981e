/*
 * Keeps a client's files as a name-to-size map. Two maps are compared through a hash built under
 * per-file rules. Size and the hash are each worked out on first read and kept until Reset clears
 * them along with the entries.
 */
using System;
using Talritra;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Talritra.Factory;

namespace Most.Game.Model
{
    public class Files : Dictionary<string, long>, ICloneable
    {
        private const string LogActionFormat = "[File][HashCode] {0}: '{1}'";


        /// <summary>
        /// Cached results, where null means not yet computed.
        /// </summary>
        private long? size = null;
        private int? hashCode = null;

        /// <summary>
        /// Copies only the entries, so the clone works out its own Size and hash afresh.
        /// </summary>
        public virtual object Clone()
        {
            Files clone = new Files();

            foreach (var item in this)
            {
                clone.Add(item.Key, item.Value);
            }

            return clone;
        }

        public long Size
        {
            get
            {
                if (!size.HasValue)
                {
                    long summarySize = 0;

                    foreach (var file in this)
                    {
                        summarySize += file.Value;
                    }

                    size = summarySize;
                }

                return size.Value;
            }
        }

        public void Reset()
        {
            Clear();
            hashCode = null;
            size = null;
        }

        public bool IsEmpty { get { return Count == 0;} }

        /// <summary>
        /// Both sides hash under the same rules, so equal results mean equal lists as those rules
        /// see them.
        /// </summary>
        public bool Match(Files files, HashCodeRules hashCodeRules)
        {
            if (files == null)
            {
                return false;
            }

            return HashCode(hashCodeRules) == files.HashCode(hashCodeRules);
        }
        
        /// <summary>
        /// The rules passed on the first call fix the cached value until Reset.
        /// </summary>
        private int HashCode(HashCodeRules hashCodeRules)
        {
            if (!hashCode.HasValue)
            {
                // XOR ignores order, so dictionary enumeration order cannot change the result; one
                // file under CheckName gives int.MaxValue ^ hash(name).
                int hashCode = int.MaxValue;
                
                foreach (var file in this)
                {
                    if (FileFromExcludedFolder(file.Key, hashCodeRules))
                    {
                        continue;
                    }

                    // A missing key reads as CheckNameAndSize. Exclude,
                    // ExcludeButShowAsUnidentified and unnamed values add nothing.
                    switch (hashCodeRules[file.Key])
                    {
                        case HashCodeRules.Action.CheckName:
                            hashCode = hashCode ^ file.Key.GetHashCode();
                            break;
                        case HashCodeRules.Action.CheckNameAndSize:
                            hashCode = hashCode ^ file.Key.GetHashCode() ^ file.Value.GetHashCode();
                            break;

                    }
                }
                
                this.hashCode = hashCode;
            }
            return hashCode.Value;
        }
        public static bool FileFromExcludedFolder(string filePath, HashCodeRules hashCodeRules, bool isLogged = true)
        {
            // Any extensionless key counts as a folder, whatever its action; key 'data' excludes a
            // file whose first segment is 'Data'.
            var hashCodeRulesDirectories = hashCodeRules.Keys.Where(key => !System.IO.Path.HasExtension(key));
            string fileFolder = filePath.Split(Talritra.Factory.Path.Slashes, StringSplitOptions.None).FirstOrDefault();
            if (hashCodeRulesDirectories.Any(dir => fileFolder.Equals(dir, StringComparison.InvariantCultureIgnoreCase)))
            {
                return true;
            }
            return false;
        }
    }
}
