/*
 * Converts between raw item lists and the model item tree in both directions, recursing into child
 * items and handing paths, patches and localization to their own factories. Reading drops empty
 * branches, and writing turns empty collections into null. The nested Names class gathers every
 * item name from a raw configuration.
 */
using System;
using System.Collections.Generic;
using Item = Most.Configuration.Model.Item;
using RawItem = Most.Configuration.Model.Raw.Item;
using RawLocalizations = Most.Configuration.Model.Raw.Localizations;

namespace Most.Configuration.Factory
{
  public static class Items
  {
    public static Model.Items Generate( IEnumerable<RawItem> rawItems, RawLocalizations rawLocalizations )
    {
      Model.Items items = new Model.Items();

      if( rawItems != null )
      {
        foreach( var rawItem in rawItems )
        {
          // rawLocalizations is dereferenced for every item, so it must be non-null whenever
          // rawItems has entries; a name with no localization entry gives a null Localization.
          var item = new Item( rawItem.Kind, rawItem.Name, Talritra.Factory.Attribute.Boolean.Generate( rawItem.Enabled ) ) {
            Items = Generate( rawItem.Items, rawLocalizations ),
            Paths = Factory.Paths.Generate( rawItem.Paths ),
            Patches = Factory.Patches.Generate( rawItem.Patches ),
            Localization = Localization.Generate( rawLocalizations.Find( rawItem.Name ) ),
          };

          // An item is kept only if it has child items or paths; patches alone don't keep it.
          // Children are filtered first, so a group whose only child has neither is dropped as
          // well.
          if( item.Items.Count != 0 || item.Paths.Count != 0 )
            items.Add( item );
        }
      }

      return items;
    }

    public static List<RawItem> Generate( Model.Items items )
    {
      List<RawItem> rawItems = null;

      if( items != null )
      {
        rawItems = new List<RawItem>();

        foreach( var item in items )
        {
          // Localization is not written here; Localization.Generate(Model.Configuration) builds it
          // as a separate list.
          RawItem rawItem = new RawItem {
            Kind = item.Kind,
            Name = item.Name,
            Items = Generate( item.Items ),
            Paths = Factory.Paths.Generate( item.Paths ),
            Patches = Factory.Patches.Generate( item.Patches )
          };

          rawItems.Add( rawItem );
        }
      }

      // Returns null rather than an empty list, so an item with no children gets a null Items in
      // the raw form.
      if( rawItems == null || rawItems.Count <= 0 )
        return null;

      return rawItems;
    }

    public static class Names
    {
      public static HashSet<string> Generate( Model.Raw.Configuration configuration )
      {
        var names = new HashSet<string>();

        Generate( names, configuration.Items );

        return names;
      }

      private static void Generate( HashSet<string> names, List<RawItem> items )
      {
        if( items != null )
        {
          foreach( var item in items )
          {
            // Leaves are included, unlike Groups.Names, which keeps only non-leaf items;
            // configuration must be non-null.
            names.Add( item.Name );
            Generate( names, item.Items );
          }
        }
      }
    }
  }
}
