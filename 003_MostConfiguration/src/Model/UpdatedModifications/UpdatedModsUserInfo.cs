/*
 * Tracks which modifications of a version are new or updated and which of them the user has not
 * yet seen, and stores this as JSON. AddModifications replaces the current set from a list and
 * marks each entry unseen. Reset clears everything. Time parses the stored DateTime string with a
 * fixed day-first pattern.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Talritra.Extensions;
using Newtonsoft.Json;

namespace Most.Configuration.Model.UpdatedModifications
{
    /// <summary>
    /// OptIn writes only members marked JsonProperty, so Time, the count and IsEmpty stay out of
    /// the JSON.
    /// </summary>
    [JsonObject(memberSerialization: MemberSerialization.OptIn)]
    public class UpdatedModsUserInfo
    {
        [JsonProperty]
        public Dictionary<string, UpdatedModificationState> UnseenUpdatedModifications { get; set; } =
            new Dictionary<string, UpdatedModificationState>();

        [JsonProperty]
        public Dictionary<string, UpdatedModificationState> UpdatedModifications { get; set; } =
            new Dictionary<string, UpdatedModificationState>();

        [JsonProperty]
        public string Version { get; set; } = string.Empty;

        [JsonProperty]
        public string DateTime { get; set; } = string.Empty;

        public DateTime Time => DateTime.ToDateTime("dd.MM.yyyy HH:mm:ss");

        /// <summary>
        /// Only New and Updated states count; None and any other state are ignored.
        /// </summary>
        public int UpdatedModificationsCount =>
            UpdatedModifications.Values
                .Where(val => val == UpdatedModificationState.New || val == UpdatedModificationState.Updated).Count();

        /// <summary>
        /// UpdatedModifications and DateTime are not checked; no unseen entries and no version make
        /// it empty.
        /// </summary>
        public bool IsEmpty => !UnseenUpdatedModifications.Any() && string.IsNullOrEmpty(Version);

        private void AddModification(string modName, UpdatedModificationState state)
        {
            // The dictionary is cleared at the start of each batch, so only a name repeated within
            // one call is skipped here, and the first state given for it wins.
            if (UpdatedModifications.ContainsKey(modName))
            {
                Talritra.Logger.Log($"UnseenUpdatedModifications уже содержит мод {modName}");
                return;
            }

            this.UpdatedModifications.Add(modName, state);
            // Indexer assignment overwrites an unseen entry left from an earlier batch instead of
            // throwing.
            this.UnseenUpdatedModifications[modName] = state;
            Talritra.Logger.Log($"Мод {modName} добавлен UpdatedModifications и UnseenUpdatedModifications");
        }

        /// <summary>
        /// Only UpdatedModifications is cleared, so unseen entries from earlier calls stay; a name
        /// still unseen keeps one entry with the new state.
        /// </summary>
        public void AddModifications(IEnumerable<UpdatedModification> updatedModifications)
        {
            UpdatedModifications.Clear();
            foreach (var updMod in updatedModifications)
            {
                AddModification(updMod.Name, updMod.State);
            }
        }

        public void Reset()
        {
            this.UnseenUpdatedModifications.Clear();
            this.UpdatedModifications.Clear();
            this.Version = string.Empty;
            this.DateTime = string.Empty;
        }
    }
}
