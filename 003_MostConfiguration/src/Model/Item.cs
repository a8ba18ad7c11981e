/*
 * Item is a node in the mod tree: kind, name, enabled flag, child Items, realm-keyed Paths and
 * Patches, and localizations. Items gives three kinds of copy. Clone deep-copies everything.
 * Copy() keeps the structure, names and descriptions but gives empty paths and patches.
 * Copy(realm) deep-copies and drops any item that has neither children nor a path for the realm.
 */
using System;
using System.Collections.Generic;

using Talritra;
using Talritra.Application;
using Talritra.Extensions;

using SystemLanguage = Talritra.Application.Language;
using Most.Configuration.Model.Raw;
using FormKind = Most.Configuration.Model.Raw.Item.FormKind;

namespace Most.Configuration.Model
{
	public class Item
	{
		public Item(FormKind kind, string name, bool enabled)
		{
			Kind = kind;
			Name = name;
			Enabled = enabled;
		}
		public FormKind Kind { get; set; }

		public string Name { get; set; }

		/// <summary>
		/// False when Items is null, so only nodes with an empty child list count as leaves.
		/// </summary>
		public bool IsLeaf => Items != null && Items.Count == 0;

		public bool Enabled { get; set; }

		public Items Items { get; set; }

		public Paths Paths { get; set; }

		public Patches Patches { get; set; }

		public Localizations Localization { get; set; }

		/// <summary>
		/// Null when the item has no localizations.
		/// </summary>
		public string LocalizedName => Localization?.GetLocalizedName(SystemLanguage.Name);
	}

	public class Items : List<Item>, ICloneable
	{
		public object Clone()
		{
			var result = new Items();
			foreach (var origin in this)
			{
				// Items, Paths and Patches are dereferenced and must be non-null here;
				// Localization may be null.
				result.Add(new Item(origin.Kind, origin.Name, origin.Enabled)
				{
					Items = (Items)origin.Items.Clone(),
					Paths = (Paths)origin.Paths.Clone(),
					Patches = (Patches)origin.Patches.Clone(),
					Localization = (Localizations)origin.Localization?.Clone()
				});
			}
			return result;
		}

		public Items Copy()
		{
			var result = new Items();
			foreach (var origin in this)
			{
				result.Add(new Item(origin.Kind, origin.Name, origin.Enabled)
				{
					Items = origin.Items.Copy(),
					Paths = new Paths(),
					Patches = new Patches(),
					Localization = origin.Localization?.Copy()
				});
			}
			return result;
		}

		public Items Copy(string realm = null)
		{
			var result = new Items();
			foreach (var origin in this)
			{
				Item item = null;
				try
				{
					item = new Item(origin.Kind, origin.Name, origin.Enabled)
					{
						Items = origin.Items.Copy(realm),
						Paths = (Paths)origin.Paths.Clone(),
						Patches = (Patches)origin.Patches.Clone(),
						Localization = (Localizations)origin.Localization?.Clone()
					};
				}
				catch (Exception)
				{
					// The item name and realm are logged, then the same exception is rethrown.
					Logger.Log($"Corrupted mod: '{origin?.Name}' Realm: '{realm}'");
					throw;
				}
				// Children are copied first, so an item stays when any child survived or when
				// Paths gives a list for the realm, its own or the empty-realm one. Example: a
				// folder whose children all lack paths for the realm ends with zero children and,
				// without paths of its own, is dropped too.
				if (item.Items.Count != 0 || item.Paths[realm] != null)
				{
					result.Add(item);
				}
			}
			return result;
		}
	}
}
