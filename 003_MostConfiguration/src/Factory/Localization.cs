/*
 * Maps localization data between raw and model form: a raw entry holds shared fields plus a list
 * of per-language entries, which the model keys by language. The per-entry converters copy fields
 * and return null for null input. The configuration-level method walks the model tree and builds
 * one raw list with an entry for each node.
 */
using Localizations = Most.Configuration.Model.Localizations;
using RawLocalization = Most.Configuration.Model.Raw.Localization;
using RawLocalizations = Most.Configuration.Model.Raw.Localizations;

namespace Most.Configuration.Factory
{
  public static class Localization
  {
    public static Localizations Generate( RawLocalizations.Item rawLocalizations )
    {
      Localizations localizations = null;

      if( rawLocalizations != null )
      {
        localizations = new Localizations {
          Name = rawLocalizations.Name,
          Url = rawLocalizations.Url,
          Movie = rawLocalizations.Movie,
          Author = rawLocalizations.Author,
          Preview = rawLocalizations.Preview,
        };

        // rawLocalizations.Localizations must be non-null here, and each entry is stored under its
        // Language. Author exists only at the shared level, while Description, Attention and
        // Hyperlink exist only per language.
        foreach( var localization in rawLocalizations.Localizations )
          localizations[localization.Language] = new Model.Localization {
            Name = localization.Name,
            Url = localization.Url,
            Movie = localization.Movie,
            Description = localization.Description,
            Attention = localization.Attention,
            Hyperlink = localization.Hyperlink,
            Preview = localization.Preview,
          };
      }

      return localizations;
    }

    public static RawLocalizations.Item Generate( Localizations localizations )
    {
      RawLocalizations.Item rawLocalizations = null;

      if( localizations != null )
      {
        // The list starts empty, so a model with no languages still gives an empty, non-null list.
        rawLocalizations = new RawLocalizations.Item {
          Name = localizations.Name,
          Url = localizations.Url,
          Movie = localizations.Movie,
          Author = localizations.Author,
          Preview = localizations.Preview,

          Localizations = new System.Collections.Generic.List<RawLocalization>()
        };

        foreach( var localization in localizations )
        {
          RawLocalization rawLocalization = new RawLocalization {
            Language = localization.Key,
            Name = localization.Value.Name,
            Url = localization.Value.Url,
            Movie = localization.Value.Movie,
            Preview = localization.Value.Preview,
            Description = localization.Value.Description,
            Attention = localization.Value.Attention,
            Hyperlink = localization.Value.Hyperlink,
          };

          rawLocalizations.Localizations.Add( rawLocalization );
        }
      }

      return rawLocalizations;
    }

    /// <summary>
    /// Flattens the root and the whole item tree into one localization list, parent before
    /// children, then sorts it.
    /// </summary>
    public static RawLocalizations Generate( Model.Configuration configuration )
    {
      RawLocalizations rawLocalizations = null;

      if( configuration != null )
      {
        rawLocalizations = new RawLocalizations {
          Version = configuration.Version,
        };

        // A root without localization adds a null entry, and so does any item below that has none.
        rawLocalizations.Add( Generate( configuration.Localization ) );
        Generate( configuration.Items, rawLocalizations );
        rawLocalizations.Sort();
      }

      return rawLocalizations;
    }

    /// <summary>
    /// Pre-order walk, so an item's entry comes before its children's. items and every nested Items
    /// must be non-null, which Items.Generate always provides.
    /// </summary>
    private static void Generate( Model.Items items, RawLocalizations rawLocalizations )
    {
      foreach( var item in items )
      {
        var rawLocalization = Generate( item.Localization );
        rawLocalizations.Add( rawLocalization );

        Generate( item.Items, rawLocalizations );
      }
    }
  }
}
