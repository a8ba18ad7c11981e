/*
 * Converts the collection of updates between raw and model form, keying model updates by the text
 * form of their timestamp and carrying UpdatedModifications across unchanged.
 */
using RawUpdate = Most.Configuration.Model.Raw.Update;
using RawUpdates = Most.Configuration.Model.Raw.Updates;

namespace Most.Configuration.Factory
{
  public static class Updates
  {
    public static Model.Updates Generate( RawUpdates rawUpdates )
    {
      Model.Updates updates = null;

      if( rawUpdates != null )
      {
        updates = new Model.Updates();

        foreach( RawUpdate rawUpdate in rawUpdates )
        {
          var update = Update.Generate( rawUpdate );
          // The key is UpdateDateTime.ToString(), so two updates whose timestamps print the same
          // text share one key.
          updates[update.UpdateDateTime.ToString()] = update;
        }

        updates.UpdatedModifications = rawUpdates.UpdatedModifications;
      }

      return updates;
    }

    public static RawUpdates Generate( Model.Configuration configuration )
    {
      RawUpdates rawUpdates = null;

      // Returns null when there is no configuration or no update collection.
      if( configuration != null && configuration.Updates != null )
      {
        rawUpdates = new RawUpdates { UpdatedModifications = configuration.Updates.UpdatedModifications };

        foreach( var update in configuration.Updates.Values )
        {
          var rawUpdate = Update.Generate( update );
          rawUpdates.Add( rawUpdate );
        }
      }

      return rawUpdates;
    }
  }
}
