/*
 * Verify throws FileNotFound when the configuration file was not read and VersionBroken when its
 * version differs from the index. The nested Paths, Patches and Localization.Preview classes give
 * configuration-level checks by passing the configuration, or its Items, to the Item and Items
 * verifiers.
 */
namespace Most.Configuration.Verifier
{
    public static class Configuration
    {
        /// <summary>
        /// Runs before Verifier.Additions reads the same configuration, so a null configuration is
        /// reported here as FileNotFound.
        /// </summary>
        public static void Verify(string version, Model.Raw.Configuration configuration)
        {
            if(configuration is null)
            {
                throw new Talritra.FileNotFound(Storage.Raw.Configuration.FileName);
            }

            if(configuration.Version != version)
            {
                throw new VersionBroken(Storage.Raw.Configuration.FileName, version, configuration.Version);
            }
        }

        public static class Paths
        {
            public static bool IsEmpty(Model.Configuration configuration)
            {
                // IsEmpty passes the whole configuration, while IsStaffed passes only
                // configuration.Items together with the set of required names.
                return Item.Paths.IsEmpty(configuration);
            }

            public static bool IsStaffed(Model.Configuration configuration, System.Collections.Generic.HashSet<string> requiredNames)
            {
                return Items.Paths.IsStaffed(configuration.Items, requiredNames);
            }
        }

        public static class Patches
        {
            public static bool IsEmpty(Model.Configuration configuration)
            {
                return Item.Patches.IsEmpty(configuration);
            }

            public static bool IsStaffed(Model.Configuration configuration, System.Collections.Generic.HashSet<string> requiredNames)
            {
                return Items.Patches.IsStaffed(configuration.Items, requiredNames);
            }
        }

        public static class Localization
        {
            public static class Preview
            {
                public static bool IsEmpty(Model.Configuration configuration)
                {
                    // The null-conditional operator means a null configuration passes null Items
                    // on rather than throwing here.
                    return Items.Localization.Preview.IsEmpty(configuration?.Items);
                }

                public static bool IsStaffed(Model.Configuration configuration)
                {
                    return Items.Localization.Preview.IsStaffed(configuration?.Items);
                }
            }
        }
    }
}
