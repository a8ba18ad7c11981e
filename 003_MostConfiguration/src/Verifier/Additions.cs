/*
 * Checks a version's additions against that version's configuration and throws at the first
 * problem found. The checks run in order: the file must be present, its version must match, and
 * every value name produced from each addition's modifications must appear among the
 * configuration's item names.
 */
namespace Most.Configuration.Verifier
{
    public static class Additions
    {
        public static void Verify(string version, Model.Raw.Configuration configuration, Model.Raw.Additions additions)
        {
            if(additions is null)
            {
                throw new Talritra.FileNotFound(Storage.Raw.Additions.FileName);
            }

            if(additions.Version != version)
            {
                throw new VersionBroken(Storage.Raw.Additions.FileName, version, additions.Version);
            }

            // The set of names the configuration allows is built once and then reused for every
            // addition.
            var configurationNames = Factory.Items.Names.Generate(configuration);
            foreach (var addition in additions)
            {
                var valueNames = Factory.Addition.Generate(addition.Modifications);
                foreach(var valueName in valueNames)
                {
                    if(!configurationNames.Contains(valueName))
                    {
                        // Only the first unknown name is reported; the check stops there.
                        throw new InvalidAddition(version, valueName);
                    }
                }
            }
        }
    }
}
