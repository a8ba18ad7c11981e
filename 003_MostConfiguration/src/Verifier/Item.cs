/*
 * Checks an item subtree for paths, patches and localization previews, using Verifier.Items for
 * the children. IsEmpty asks whether nothing in the subtree has the feature, and IsStaffed asks
 * whether every node that needs it has it.
 */
using System.Collections.Generic;

namespace Most.Configuration.Verifier
{
  public static class Item
  {
    public static class Paths
    {
      public static bool IsEmpty( Model.Item item )
      {
        if( item != null && item.Paths.Count > 0 )
          return false;

        // A null item counts as empty, because Items.Paths.IsEmpty(null) returns true.
        return Items.Paths.IsEmpty( item?.Items );
      }

      public static bool IsStaffed( Model.Item item, HashSet<string> requiredNames )
      {
        // requiredNames must be non-null whenever item is. A required item without paths fails
        // even if its children have some.
        if( item != null && requiredNames.Contains( item.Name ) && item.Paths.Count == 0 )
          return false;

        return Items.Paths.IsStaffed( item?.Items, requiredNames );
      }
    }

    public static class Patches
    {
      public static bool IsEmpty( Model.Item item )
      {
        if( item != null && item.Patches.Count > 0 )
          return false;

        return Items.Patches.IsEmpty( item?.Items );
      }

      public static bool IsStaffed( Model.Item item, HashSet<string> requiredNames )
      {
        if( item != null && requiredNames.Contains( item.Name ) && item.Patches.Count == 0 )
          return false;

        return Items.Patches.IsStaffed( item?.Items, requiredNames );
      }
    }

    public static class Localization
    {
      public static class Preview
      {
        public static bool IsEmpty( Model.Item item )
        {
          // Only per-language previews count here; the shared Localization.Preview is not checked.
          if( item != null && item.Localization != null )
          {
            foreach( var localization in item.Localization.Values )
              if( !string.IsNullOrEmpty( localization.Preview ) )
                return false;
          }

          return Items.Localization.Preview.IsEmpty( item?.Items );
        }

        public static bool IsStaffed( Model.Item item )
        {
          if( item == null )
            return false;

          if( item.Localization == null )
            return false;

          if( item.Localization.Count == 0 )
            return false;

          // When the shared preview is set, languages may lack their own; otherwise every language
          // needs one, so no shared preview plus one empty per-language preview fails.
          bool atLeastOnce = item.Localization.Preview != null;

          foreach( var localization in item.Localization.Values )
            if( string.IsNullOrEmpty( localization.Preview ) && !atLeastOnce )
              return false;

          // Children are checked the same way, so every item in the subtree needs non-empty
          // localization; an item with no children passes this call.
          return Items.Localization.Preview.IsStaffed( item.Items );
        }
      }
    }
  }
}
