/*
 * Localization holds one language's texts for a mod; Localizations maps language keys to them and
 * keeps fallback values at the top level. Select and GetLocalizedName read the language entry and
 * fall back, field by field, to the top-level values. Clone copies everything, while Copy keeps
 * only names and descriptions and blanks links, media and author.
 */
using System.Collections.Generic;

using Talritra;
using Talritra.Application;
using Talritra.Extensions;

namespace Most.Configuration.Model
{
	public class Localization
	{
		#pragma warning disable IDE1006
		#pragma warning disable CA1819
		public string Name { get; set; }

		public string Url { get; set; }

		public string Movie { get; set; }

		public string Preview { get; set; }

		public string Description { get; set; }

		public string Attention { get; set; }

		public string Hyperlink { get; set; }
		#pragma warning restore

		public Localization Clone()
		{
			// All members are strings, so a memberwise copy is independent.
			return (Localization)MemberwiseClone();
		}

		public Localization Copy()
		{
			// Attention and Hyperlink are not set, so the copy leaves them null as well.
			return new Localization
			{
				Name = Name,
				Url = null,
				Movie = null,
				Preview = null,
				Description = Description
			};
		}
	};


	public class Localizations : Dictionary<string, Localization>
	{
		public string Name { get; set; }

		public string Url { get; set; }

		public string Movie { get; set; }

		public string Author { get; set; }

		public string Preview { get; set; }

		public void Select
		(
			string language,
			out string name,
			out string url,
			out string movie,
			out string author,
			out string description,
			out string preview,
			out string attention,
			out string hyperlink)
		{
			Localization localization = null;
			if (language != null)
			{
				TryGetValue(language, out localization);
			}
			// Each field prefers the language entry; a missing or null language uses the top-level
			// values.
			name = localization?.Name ?? Name;
			url = localization?.Url ?? Url;
			movie = localization?.Movie ?? Movie;
			// Author has no per-language value.
			author = Author;
			// There is no top-level description, so the mod name stands in.
			description = localization?.Description ?? Name;
			// Attention and hyperlink have no fallback and stay null when the language has no
			// entry.
			attention = localization?.Attention;
			hyperlink = localization?.Hyperlink;
			preview = localization?.Preview ?? Preview;
		}

		public string GetLocalizedName(string language)
		{
			Localization localization = null;
			if (language != null)
			{
				TryGetValue(language, out localization);
			}
			return localization?.Name ?? Name;
		}

		public object Clone()
		{
			var clone = new Localizations
			{
				Name = Name,
				Url = Url ,
				Movie = Movie,
				Author = Author,
				Preview = Preview
			};

			foreach(var pair in this)
			{
				// Each entry is cloned, so edits to the clone's localizations do not reach this
				// object.
				clone.Add(pair.Key, pair.Value.Clone());
			}

			return clone;
		}

		public Localizations Copy()
		{
			var copy = new Localizations
			{
				Name = Name,
				Url = null,
				Movie = null,
				Author = null,
				Preview = null,
			};

			foreach (var pair in this)
			{
				copy.Add(pair.Key, pair.Value.Copy());
			}

			return copy;
		}
	}
}
