/*
 * Converts patches both ways between a raw list of realm/value pairs and the model's realm-keyed
 * collection.
 */
using System.Collections.Generic;
using RawPatch = Most.Configuration.Model.Raw.Patch;

namespace Most.Configuration.Factory
{
  public static class Patches
  {
    public static Model.Patches Generate( IEnumerable<RawPatch> rawPatches )
    {
      Model.Patches patches = new Model.Patches();

      if( rawPatches != null )
      {
        foreach( var rawPatch in rawPatches )
          patches[rawPatch.Realm] = rawPatch.Value;
      }

      return patches;
    }

    public static List<RawPatch> Generate( Model.Patches patches )
    {
      List<RawPatch> rawPatches = null;

      if( patches != null )
      {
        rawPatches = new List<RawPatch>();

        foreach( var key in patches.Keys )
        {
          // The empty-string key is written back as a null Realm.
          var realm = key == string.Empty ? null : key;

          rawPatches.Add( new RawPatch {
            Realm = realm,
            Value = patches[key]
          } );
        }
      }

      // A null or empty collection gives null, not an empty list.
      if( rawPatches == null || rawPatches.Count <= 0 )
        return null;

      return rawPatches;
    }
  }
}
