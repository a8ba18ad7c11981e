/*
 * Converts one update between its raw form, a timestamp plus a list of per-language HTML entries,
 * and the model, which keys those entries by language.
 */
using RawUpdate = Most.Configuration.Model.Raw.Update;

namespace Most.Configuration.Factory
{
  public static class Update
  {
    public static Model.Update Generate( RawUpdate rawUpdate )
    {
      var update = new Model.Update();
      update.UpdateDateTime = rawUpdate.UpdateDateTime;

      // rawUpdate and its Localizations must be non-null; each entry is stored under its Language.
      foreach( var rawUpdateLocalization in rawUpdate.Localizations )
      {
        var updateLocalization = UpdateLocalization.Generate( rawUpdateLocalization );
        update[updateLocalization.Language] = updateLocalization;
      }

      return update;
    }

    public static RawUpdate Generate( Model.Update update )
    {
      var rawUpdate = new RawUpdate();
      rawUpdate.UpdateDateTime = update.UpdateDateTime;
      rawUpdate.Localizations = new System.Collections.Generic.List<Model.Raw.UpdateLocalization>();

      // Only the values are written out, because each entry carries its own Language.
      foreach( var updateLocalization in update.Values )
      {
        var rawUpdateLocalization = UpdateLocalization.Generate( updateLocalization );
        rawUpdate.Localizations.Add( rawUpdateLocalization );
      }

      return rawUpdate;
    }
  }
}
