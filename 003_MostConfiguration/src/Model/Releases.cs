/*
 * Maps realm codes to raw release records. A Releases equals another Releases or a raw Releases
 * list when their realms and release dates match. Release and ExpectedDate upper-case the realm
 * for lookup and return DateTime.MaxValue for an empty realm. A missing release also gives
 * MaxValue, while a missing expected date gives the nearest default from the releases factory.
 */
using System;
using System.Collections.Generic;

using Talritra;
using Talritra.Extensions;

using Most.Configuration.Model.Raw;

namespace Most.Configuration.Model
{
	public class Releases : Dictionary<string, Most.Configuration.Model.Raw.Configurations.Release>, ICloneable
	{
		public override int GetHashCode()
		{
			var hashCode = int.MaxValue;
			foreach (var release in this)
			{
				// XOR does not depend on order, so the same pairs give the same hash in any
				// enumeration order.
				hashCode = hashCode ^ release.Key.GetHashCode() ^ release.Value.GetHashCode();
			}
			return hashCode;
		}

		public override bool Equals(object value)
		{
			// Both casts are tried; any other value compares unequal.
			Releases releases1 = value as Releases;
			Most.Configuration.Model.Raw.Configurations.Releases releases2 = value as Most.Configuration.Model.Raw.Configurations.Releases;
			if (releases1 != null)
			{
				if (Count != releases1.Count)
				{
					return false;
				}
				// Only release dates are compared, so differing expected dates still count as
				// equal.
				foreach (var release in this)
				{
					// Release returns DateTime.MaxValue for a missing realm, which matches no
					// stored release date.
					if (!releases1.Release(release.Key).Equals(release.Value.ReleaseDate))
					{
						return false;
					}
				}
			}
			else if (releases2 != null)
			{
				if (Count != releases2.Count)
				{
					return false;
				}
				foreach (var release in releases2)
				{
					// Release upper-cases the raw realm, so its case does not affect the match.
					if (!Release(release.Realm).Equals(release.ReleaseDate))
					{
						return false;
					}
				}
			}
			else
			{
				return false;
			}
			return true;
		}

		public object Clone()
		{
			var result = new Releases();
			foreach (var pair in this)
			{
				result.Add(pair.Key, (Most.Configuration.Model.Raw.Configurations.Release) pair.Value.Clone());
			}
			return result;
		}

		public DateTime Release(string realm)
		{
			if (string.IsNullOrEmpty(realm))
			{
				// MaxValue stands for not released; it is never <= now.
				return DateTime.MaxValue;
			}
			Most.Configuration.Model.Raw.Configurations.Release release = null;
			// Lookups upper-case the realm with the current culture, so keys match only in upper
			// case.
			TryGetValue(realm.ToUpper(), out release);
			return release?.ReleaseDate ?? DateTime.MaxValue;
		}

		public DateTime ExpectedDate(string realm)
		{
			if (string.IsNullOrEmpty(realm))
			{
				return DateTime.MaxValue;
			}
			Most.Configuration.Model.Raw.Configurations.Release release = null;
			TryGetValue(realm.ToUpper(), out release);
			return release?.ExpectedDate ?? Factory.Releases.ExpectedDate.Nearest;
		}
	}
}
