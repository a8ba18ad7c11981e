/*
 * Applies the per-item checks of Verifier.Item to each item in a collection and stops at the first
 * item that fails; the two classes call each other to walk the whole tree.
 */
using System.Collections.Generic;

namespace Most.Configuration.Verifier
{
  public static class Items
  {
    public static class Paths
    {
      public static bool IsEmpty( Model.Items items )
      {
        // A null or empty collection counts as empty, and so does a list whose items have no paths
        // anywhere below them.
        if( items != null )
          foreach( var item in items )
            if( !Item.Paths.IsEmpty( item ) )
              return false;

        return true;
      }

      public static bool IsStaffed( Model.Items items, HashSet<string> requiredNames )
      {
        // A null or empty collection passes, since it holds no required item that could lack
        // paths.
        if( items != null )
          foreach( var item in items )
            if( !Item.Paths.IsStaffed( item, requiredNames ) )
              return false;

        return true;
      }
    }

    public static class Patches
    {
      public static bool IsEmpty( Model.Items items )
      {
        if( items != null )
          foreach( var item in items )
            if( !Item.Patches.IsEmpty( item ) )
              return false;

        return true;
      }

      public static bool IsStaffed( Model.Items items, HashSet<string> requiredNames )
      {
        if( items != null )
          foreach( var item in items )
            if( !Item.Patches.IsStaffed( item, requiredNames ) )
              return false;

        return true;
      }
    }

    public static class Localization
    {
      public static class Preview
      {
        public static bool IsEmpty( Model.Items items )
        {
          if( items != null )
            foreach( var item in items )
              if( !Item.Localization.Preview.IsEmpty( item ) )
                return false;

          return true;
        }

        public static bool IsStaffed( Model.Items items )
        {
          // A null list passes here, but Item.Localization.Preview.IsStaffed fails for a null
          // item, so one null entry inside a list fails the whole list.
          if( items != null )
            foreach( var item in items )
              if( !Item.Localization.Preview.IsStaffed( item ) )
                return false;

          return true;
        }
      }
    }
  }
}
