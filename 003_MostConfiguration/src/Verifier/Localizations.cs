/*
 * Rejects a localizations file that was not read, with FileNotFound, or one whose Version
 * attribute differs from the index version, with VersionBroken.
 */
namespace Most.Configuration.Verifier
{
    public static class Localizations
    {
        public static void Verify(string version, Model.Raw.Localizations localizations)
        {
            if(localizations is null)
            {
                throw new Talritra.FileNotFound(Storage.Raw.Localizations.FileName);
            }

            if(localizations.Version != version)
            {
                throw new VersionBroken(Storage.Raw.Localizations.FileName, version, localizations.Version);
            }
        }
    }
}
