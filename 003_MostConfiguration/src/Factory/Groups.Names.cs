/*
 * Collects the names of the configuration root and of every non-leaf item below it into a set,
 * walking the tree depth-first; leaf items are skipped, and so are any children they have.
 */
using System.Collections.Generic;

using Item = Most.Configuration.Model.Item;

namespace Most.Configuration.Factory
{
  public static class Groups
  {
    public static class Names
    {
      public static HashSet<string> Generate( Model.Configuration configuration )
      {
        var names = new HashSet<string>();

        // The root goes in as an Item, so its own name is added too when its IsLeaf is false.
        Generate( configuration as Item, names );

        return names;
      }

      private static void Generate( Item item, HashSet<string> names )
      {
        if( item != null && !item.IsLeaf )
        {
          names.Add( item.Name );

          if( item.Items != null )
          {
            foreach( var subItem in item.Items )
            {
              Generate( subItem, names );
            }
          }
        }
      }
    }
  }
}
