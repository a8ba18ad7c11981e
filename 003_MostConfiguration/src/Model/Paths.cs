/*
 * Maps realm names to lists of normalized paths, with the empty key holding paths for every realm.
 * The indexer returns the realm's own list, else the shared one, else null. Add appends to the
 * realm's own list and creates it if needed.
 */
using System.Collections.Generic;
using System.Linq;

using Talritra.Factory;

namespace Most.Configuration.Model
{
	public class Paths : System.ICloneable
	{
		protected Dictionary<string, List<string>> Items = new Dictionary<string, List<string>>();
		public static readonly string AnyRealm = string.Empty;

		public List<string> this[string realm]
		{
			get
			{
				if (!Items.TryGetValue(realm ?? AnyRealm, out var result))
				{
					Items.TryGetValue(AnyRealm, out result);
				}
				// The stored list itself is returned, so changing it changes this object.
				return result;
			}
		}

		public Dictionary<string, List<string>>.KeyCollection Keys => Items.Keys;

		public Dictionary<string, List<string>>.ValueCollection Values => Items.Values;

		public void Add(string realm, string path)
		{
			// Only the realm's own list is taken; the empty-key fallback is for reading.
			if (!Items.TryGetValue(realm ?? AnyRealm, out var paths))
			{
				paths = new List<string>();
				Items.Add(realm ?? AnyRealm, paths);
			}
			paths.Add(Path.Normalize(path));
		}

		/// <summary>
		/// Counts realm entries, not paths.
		/// </summary>
		public int Count => Values.Count;

		public bool Remove(string realm)
		{
			return Items.Remove(realm ?? string.Empty);
		}

		public object Clone()
		{
			// ToList gives each realm a new list, so adding to the clone leaves the source
			// unchanged.
			return new Paths
			{
				Items = Items.ToDictionary(item => item.Key, item => item.Value.ToList())
			};
		}
	}
}
