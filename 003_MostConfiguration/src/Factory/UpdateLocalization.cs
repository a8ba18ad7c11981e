/*
 * Copies an update's per-language entry, its Language and HTML, between raw and model form in
 * either direction; each converter needs a non-null argument.
 */
using RawUpdateLocalization = Most.Configuration.Model.Raw.UpdateLocalization;

namespace Most.Configuration.Factory
{
  public static class UpdateLocalization
  {
    public static Model.UpdateLocalization Generate( RawUpdateLocalization rawUpdateLocalization )
    {
      return new Model.UpdateLocalization
      {
        Language = rawUpdateLocalization.Language,
        HTML = rawUpdateLocalization.HTML,
      };
    }

    public static RawUpdateLocalization Generate( Model.UpdateLocalization updateLocalization )
    {
      return new RawUpdateLocalization
      {
        Language = updateLocalization.Language,
        HTML = updateLocalization.HTML,
      };
    }
  }
}
