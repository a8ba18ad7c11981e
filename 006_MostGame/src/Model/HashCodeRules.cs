/*
 * Maps file or folder names to how they count in the file-list hash. Names without an entry fall
 * back to checking both name and size.
 */
using System;
using System.Collections.Generic;

namespace Most.Game.Model
{
    public class HashCodeRules : Dictionary<string, HashCodeRules.Action>
    {
        /// <summary>
        /// Numbers match the raw FileAction.Action integers; the raw default -1 reads as Exclude.
        /// </summary>
        public enum Action
        {
            Exclude = -1,
            ExcludeButShowAsUnidentified = 0,
            CheckName = 1,
            CheckNameAndSize = 2
        }

        /// <summary>
        /// Get-only and hides the base indexer, so entries are added with Add.
        /// </summary>
        public new Action this[string key]
        {
            get
            {
                if (!TryGetValue(key, out var value))
                {
                    value = Action.CheckNameAndSize;
                }

                return value;
            }
        }

        /// <summary>
        /// Returns a new dictionary holding the same key-action pairs.
        /// </summary>
        public object Clone()
        {
            HashCodeRules rules = new HashCodeRules();
            foreach (var rule in this)
            {
                rules.Add(rule.Key, rule.Value);
            }
            return rules;
        }
    }
}
