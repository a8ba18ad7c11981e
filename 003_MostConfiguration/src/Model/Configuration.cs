/*
 * A Configuration is the root Item of a versioned tree of mods and also carries release dates,
 * transactions, additions, updates, hash rules and conflicts. Find, Path and Patch reach any
 * descendant by name through a flat name-to-item index that a recursive walk builds on first use.
 * Names lists the leaf names from that same index. Both caches are filled once and never rebuilt,
 * so the Items tree must be complete before the first lookup.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Talritra;
using Talritra.Application;

using Most.Configuration.Factory;
using Most.Configuration.Model.Conflict;
using Most.Configuration.Model.UpdatedModifications;
using Most.Configuration.Model.Raw;

namespace Most.Configuration.Model
{
	public class Configuration : Item
	{
		public Configuration(string version, Raw.Item.FormKind kind, string name, bool enabled)
		: base(kind, name, enabled)
		{
			Version = version;
		}

		public string Version { get; protected set; }

		public Releases Releases { get; set; }

		public Transactions Transactions { get; set; }

		public Additions Additions { get; set; }

		public Updates Updates { get; set; }

        public Game.Model.HashCodeRules HashCodeRules { get; set; }

        public List<Conflict.Conflict> Conflicts { get; set; }

		public List<string> Path(string realm, string name)
		{
			// Null when no item has that name; otherwise the item's Paths indexer falls back to
			// its empty-realm list.
			return Find(name)?.Paths[realm];
		}

		public string Patch(string realm, string name)
		{
			return Find(name)?.Patches[realm];
		}

		protected Dictionary <string, Item> All
		{
			get
			{
				if (all == null)
				{
					all = new Dictionary<string, Item>();
					Build(this, all);
				}
				return all;
			}
		}

		public Item Find(string name)
		{
			Item item = null;
			if (!string.IsNullOrEmpty(name))
			{
				All.TryGetValue(name, out item);
			}
			return item;
		}

		public HashSet<string> Names
		{
			get
			{
				if (names == null)
				{
					// IsLeaf needs a non-null, empty Items list, so items whose Items is null are
					// left out.
					var collection = All.Values.Where(item => item.IsLeaf).Select(item => item.Name);
					names = new HashSet<string>(collection);
				}
				return names;
			}
		}

		void Build(Item item, Dictionary<string, Item> result)
		{
			if (item != null && item.Items != null)
			{
				foreach (var child in item.Items)
				{
					// A repeated name overwrites the earlier entry, so Find returns the last match
					// in depth-first order; the root itself is not indexed.
					result[child.Name] = child;
					Build(child, result);
				}
			}
		}

		private Dictionary<string, Item> all;
		private HashSet<string> names;
	}
}
