/*
 * Tracks which modifications are switched off because a checked modification conflicts with them.
 * Checking a mod reads the client's configured conflict groups. The other members of every group
 * that contains the mod are stored under its name in conflictsCache and returned, so the caller
 * can disable them. Unchecking removes that entry and returns the stored names, so they can be
 * enabled again. TryGetConflict searches the stored lists to report which checked mod blocks a
 * name, and Reset empties the cache.
 */
using Most.Common.Services.ConflictResolver;
using Most.Engine.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using Most.Configuration.Model.Conflict;

namespace Most.UI.Services.ConflictResolver
{
    public class ConflictResolver : IConflictResolver
    {
        /// <summary>
        /// Key is the checked mod and value is the names it disabled; one name can appear under
        /// several keys.
        /// </summary>
        private Dictionary<string, string[]> conflictsCache = new Dictionary<string, string[]>();

        public string[] SetConflict(bool isChecked, string modificationName, Client client)
        {
            return isChecked
                ? AddConflict(modificationName, client) ?? Array.Empty<string>()
                : RemoveConflict(modificationName) ?? Array.Empty<string>();
        }

        /// <summary>
        /// Flattens every stored list on each access, so it always reflects the current cache
        /// contents.
        /// </summary>
        private IEnumerable<string> allModsDisabledByConflicts => conflictsCache.Values.SelectMany(x => x);

        public bool TryGetConflict(string modificationName, out string conflictedBy)
        {
            conflictedBy = default;
            if (!allModsDisabledByConflicts.Contains(modificationName))
            {
                return false;
            }
            // When a name sits under several keys, the first match in dictionary enumeration order
            // is reported.
            var conflict = conflictsCache.Where(x => x.Value.Contains(modificationName)).FirstOrDefault();
            conflictedBy = conflict.Key;
            return true;
        }

        public void Reset() => conflictsCache.Clear();

        private string[] AddConflict(string checkedModName, Client client)
        {
            // A mod already recorded, or one that is itself disabled by another, adds nothing, and
            // SetConflict then returns an empty array.
            if (conflictsCache.ContainsKey(checkedModName) || allModsDisabledByConflicts.Contains(checkedModName))
            {
                return null;
            }

            var configurationConflicts = client?.Configuration?.Conflicts;
            if (configurationConflicts is null)
            {
                return null;
            }

            // Example: groups "A,B,C" and "B,D" with checked "B" give ["A","C","D"]. Names are
            // split on commas only and are not trimmed, and a name shared by two groups appears
            // twice.
            var conflictingNames = configurationConflicts
                .Select(conflict => conflict.Names.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                .Where(names => names.Contains(checkedModName))
                .Select(names => names.Except(new[] { checkedModName }).ToArray())
                .SelectMany(x => x)
                .ToArray();

            // With no partners nothing is cached, so a later uncheck of this mod finds no entry
            // and returns empty.
            if (conflictingNames is null || conflictingNames.Length == 0)
            {
                return null;
            }

            conflictsCache.Add(checkedModName, conflictingNames);
            return conflictingNames;
        }

        private string[] RemoveConflict(string uncheckedModName)
        {
            if (!conflictsCache.ContainsKey(uncheckedModName))
            {
                return null;
            }

            var conflictingNames = conflictsCache[uncheckedModName];

            conflictsCache.Remove(uncheckedModName);
            return conflictingNames;
        }
    }
}
