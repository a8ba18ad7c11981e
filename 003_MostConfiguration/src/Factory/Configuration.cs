/*
 * Assembles the full configuration model from several separately loaded raw documents: the
 * releases with their expected dates, the main configuration, the localizations, the transactions,
 * the additions and the updates. Each document goes to its own factory, and the results are set on
 * one object. The reverse method writes back only what the main configuration document holds:
 * version, name, kind, items, paths, patches and updates. Additions are written back separately by
 * Additions.Generate.
 */
using static Talritra.Factory.Attribute;
using Most.Configuration.Model.UpdatedModifications;
using System.Collections.Generic;
using System;
using Raw = Most.Configuration.Model.Raw;

namespace Most.Configuration.Factory
{
    public static class Configuration
    {
        public static Model.Configuration Generate(
            Raw.Configurations.Releases rawReleases, 
            Dictionary<string, DateTime> expectedDates,
            Raw.Configuration rawConfiguration, 
            Raw.Localizations rawLocalizations,
            Raw.Transactions rawTransactions,
            Raw.Additions rawAdditions,
            Raw.Updates rawUpdates)
        {
            // The model's localization is the entry whose Name matches the configuration's Name.
            // If none matches, Find returns null and that null is passed on to
            // Localization.Generate. Conflicts are passed through as the raw list, unconverted.
            return new Model.Configuration(rawConfiguration.Version, rawConfiguration.Kind, rawConfiguration.Name, Talritra.Factory.Attribute.Boolean.Generate(rawConfiguration.Enabled))
            {
                Releases = Releases.Generate(rawReleases, expectedDates),
                Items = Items.Generate(rawConfiguration.Items, rawLocalizations),
                Paths = Paths.Generate(rawConfiguration.Paths),
                Patches = Patches.Generate(rawConfiguration.Patches),
                Localization = Localization.Generate(rawLocalizations.Find(rawConfiguration.Name)),
                Transactions = Transactions.Generate(rawTransactions),
                Additions = Additions.Generate(rawAdditions),
                HashCodeRules = HashCodeRules.Generate(rawConfiguration.HashCodeRules),
                Updates = Updates.Generate(rawUpdates),
                Conflicts = rawConfiguration.Conflicts
            };
        }

        public static Raw.Configuration Generate(Model.Configuration configuration)
        {
            return new Raw.Configuration()
            {
                Version = configuration.Version,
                Name = configuration.Name,
                Kind = configuration.Kind,
                Items = Items.Generate(configuration.Items),
                Paths = Paths.Generate(configuration.Paths),
                Patches = Patches.Generate(configuration.Patches),
                Updates = Updates.Generate(configuration)
            };
        }
    }
}
