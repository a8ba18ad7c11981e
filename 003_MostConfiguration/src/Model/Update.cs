/*
 * Update maps language keys to HTML texts and keeps a timestamp; Updates maps keys to Update and
 * holds a list of updated modifications. Clone copies each level deeply, while Copy keeps only the
 * timestamp and, for a localization, the language.
 */
using System;
using System.Collections.Generic;

namespace Most.Configuration.Model
{
	public class Update : Dictionary<string, UpdateLocalization>
	{
		public DateTime UpdateDateTime { get; set; }

		/// <summary>
		/// Copies each localization into a new dictionary, since a memberwise copy of a
		/// Dictionary shares its buckets.
		/// </summary>
		public Update Clone()
		{
			// Copy gives an empty Update with the same timestamp, and the cloned entries are added
			// to it.
			var clone = Copy();
			foreach (var pair in this)
			{
				clone.Add(pair.Key, pair.Value.Clone());
			}
			return clone;
		}

		public Update Copy()
		{
			return new Update
			{
				UpdateDateTime = UpdateDateTime
			};
		}
	};

	public class UpdateLocalization
	{
		#pragma warning disable IDE1006
		public string Language { get; set; }

		public string HTML { get; set; }
		#pragma warning restore

		public UpdateLocalization Clone()
		{
			// Both members are strings, so the memberwise copy is independent.
			return (UpdateLocalization)MemberwiseClone();
		}

		public UpdateLocalization Copy()
		{
			return new UpdateLocalization
			{
				Language = Language,
			};
		}
	};


	public class Updates : Dictionary<string, Update>
	{
		public List<Model.UpdatedModifications.UpdatedModification> UpdatedModifications { get; set; }

		public object Clone()
		{
			var copy = new Updates();

			foreach(var copyFrom in this)
			{
				// UpdatedModifications is not copied, so the clone's list is null.
				copy.Add(copyFrom.Key, (Update)copyFrom.Value.Clone());
			}

			return copy;
		}
	}
}
