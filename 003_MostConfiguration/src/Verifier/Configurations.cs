/*
 * Runs all per-version file checks for one index entry and lets the first failure propagate as an
 * exception.
 */
namespace Most.Configuration.Verifier
{
    public static class Configurations
    {
        public static void Verify(Model.Raw.Configurations.Configuration configurations, Model.Raw.Configuration configuration, Model.Raw.Localizations localizations, Model.Raw.Transactions transactions, Model.Raw.Additions additions)
        {
            // Transactions are checked first, so when several files are wrong the transactions
            // problem is the one reported. Additions are checked last, after the configuration has
            // been confirmed present, because that check reads configuration names.
            Transactions.Verify(configurations.Version, configurations.Transactions, transactions);
            Configuration.Verify(configurations.Version, configuration);
            Localizations.Verify(configurations.Version, localizations);
            Additions.Verify(configurations.Version, configuration, additions);
        }
    }
}
