/*
 * Maps realm names to one patch string each, with the empty string as the key for all realms.
 * Reading falls back to that entry when the realm has none, and a null realm means the empty key.
 */
using System.Collections.Generic;
using System.Linq;

namespace Most.Configuration.Model
{
	public class Patches : System.ICloneable
	{
		protected Dictionary<string, string> Items = new Dictionary<string, string>();
		protected static readonly string AnyRealm = string.Empty;

		public string this[string realm]
		{
			get
			{
				// Example: with entries "" → a and "RU" → b, ["RU"] gives b and ["BY"] gives a;
				// with neither key present the result is null.
				if (!Items.TryGetValue(realm ?? AnyRealm, out var result))
				{
					Items.TryGetValue(AnyRealm, out result);
				}
				return result;
			}
			set
			{
				Items[realm ?? AnyRealm] = value;
			}
		}

		public Dictionary<string, string>.KeyCollection Keys => Items.Keys;

		public Dictionary<string, string>.ValueCollection Values => Items.Values;

		/// <summary>
		/// Counts realm entries, the shared one included.
		/// </summary>
		public int Count => Values.Count;

		public bool Remove(string realm)
		{
			return Items.Remove(realm ?? string.Empty);
		}

		public object Clone()
		{
			return new Patches
			{
				Items = Items.ToDictionary(item => item.Key, item => item.Value)
			};
		}
	}
}
