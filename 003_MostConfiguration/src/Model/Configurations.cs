/*
 * Keys configurations by version and, for a realm, picks the newest one already released there,
 * returning it as a deep copy trimmed to that realm. IsDifferent and Contains compare this set
 * with raw configurations by version, transaction count and release dates. UpdatedModifications
 * carries the user's seen and unseen update state alongside.
 */
using System;
using System.Collections.Generic;

using Talritra;
using Talritra.Application;

using Most.Configuration.Model.Conflict;
using Most.Configuration.Model.UpdatedModifications;
using Most.Configuration.Model.Raw;

namespace Most.Configuration.Model
{
	public class Configurations : Dictionary<string, Configuration>
	{
		public UpdatedModsUserInfo UpdatedModifications { get; set; } = new UpdatedModsUserInfo();

		public void Add(Configuration configuration)
		{
			if (configuration != null)
			{
				// A configuration with an existing version replaces the earlier one; null is
				// ignored.
				this[configuration.Version] = configuration;
			}
		}

		public Configuration Copy(Configuration source, string realm)
		{
			Configuration result = null;
			if (source != null)
			{
				// Releases, paths, patches, transactions, additions and hash rules are cloned.
				// Items are copied for the realm, which drops items with no paths there. Conflicts
				// is the same list as the source's. Localization and Updates may be null; the
				// other members are dereferenced directly.
				result = new Configuration(source.Version, source.Kind, source.Name, source.Enabled)
				{
					Releases = (Releases)source.Releases.Clone(),
					Items = source.Items.Copy(realm),
					Paths = (Paths)source.Paths.Clone(),
					Patches = (Patches)source.Patches.Clone(),
					Localization = (Localizations)source.Localization?.Clone(),
					Transactions = (Transactions)source.Transactions.Clone(),
					Additions = (Additions)source.Additions.Clone(),
					Updates = (Updates)source.Updates?.Clone(),
					HashCodeRules = (Game.Model.HashCodeRules)source.HashCodeRules.Clone(),
					Conflicts = source.Conflicts
				};
			}
			return result;
		}

		public Configuration Actual(string realm)
		{
			Configuration result = null;
			if (!string.IsNullOrEmpty(realm))
			{
				var now = DateTime.UtcNow;
				foreach (var configuration in Values)
				{
					// A realm with no release gives DateTime.MaxValue, which is never <= now, so
					// that configuration is skipped.
					if (configuration.Releases.Release(realm) <= now)
					{
						result = Max(result, configuration);
					}
				}
			}
			// Null when the realm is empty or nothing is released yet, because Copy passes null
			// through.
			return Copy(result, realm);
		}

		public bool IsDifferent(Most.Configuration.Model.Raw.Configurations configurations)
		{
            if (Count != configurations.Count)
            {
                return true;
            }

            foreach (var configuration in configurations)
            {
				if (!Contains(configuration))
				{
                    return true;
				}
            }

            return false;
        }

        public bool Contains(Most.Configuration.Model.Raw.Configurations.Configuration configuration)
        {
            if (TryGetValue(configuration?.Version, out var c))
            {
                // A match needs the same version, an equal transaction count (a null raw count
                // counts as 0) and equal release dates per realm through Releases.Equals.
                if (c.Transactions.Count == (configuration?.Transactions ?? 0)
					&& c.Releases.Equals(configuration.Releases))
                {
                    return true;
                }
            }

            return false;
        }

        private Configuration Max(Configuration value1, Configuration value2)
		{
			if (value1 != null)
			{
				if (value2 != null)
				{
					// Compare <= 0 returns value2, so on equal versions the configuration met
					// later in the loop wins.
					if (Talritra.Version.Compare(value1.Version, value2.Version) <= 0)
					{
						return value2;
					}
					return value1;
				}
				return value1;
			}
			return value2;
		}
	}
}
