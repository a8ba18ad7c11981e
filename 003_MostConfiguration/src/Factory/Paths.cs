/*
 * Converts paths both ways between a raw list of realm/value pairs and the model's collection,
 * which groups several values under each realm key.
 */
using System.Collections.Generic;
using RawPath = Most.Configuration.Model.Raw.Path;

namespace Most.Configuration.Factory
{
  public static class Paths
  {
    public static Model.Paths Generate( IEnumerable<RawPath> rawPaths )
    {
      Model.Paths paths = new Model.Paths();

      if( rawPaths != null )
      {
        foreach( var rawPath in rawPaths )
          paths.Add( rawPath.Realm, rawPath.Value );
      }

      return paths;
    }

    public static List<RawPath> Generate( Model.Paths paths )
    {
      List<RawPath> rawPaths = null;

      if( paths != null )
      {
        rawPaths = new List<RawPath>();

        foreach( var key in paths.Keys )
        {
          // Model.Paths.AnyRealm is written back as a null Realm.
          var realm = key == Model.Paths.AnyRealm ? null : key;

          // Each value under a realm becomes its own raw entry; for example, a realm holding two
          // values gives two entries with the same Realm.
          foreach( var value in paths[key] )
            rawPaths.Add( new RawPath {
              Realm = realm,
              Value = value
            } );
        }
      }

      // A null or empty collection gives null.
      if( rawPaths == null || rawPaths.Count <= 0 )
        return null;

      return rawPaths;
    }
  }
}
