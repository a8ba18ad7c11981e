/*
 * Checks a version's transactions in order: the file must be present, its version must match the
 * index, and its entry count must equal the count stored in the index.
 */
namespace Most.Configuration.Verifier
{
    public static class Transactions
    {

        public static void Verify(string version, int count, Model.Raw.Transactions transactions)
        {
            if(transactions is null)
            {
                throw new Talritra.FileNotFound(".Transactions");
            }

            if(transactions.Version != version)
            {
                throw new VersionBroken(".Transactions", version, transactions.Version);
            }

            // The count comes from the index entry's Transactions value, which
            // Storage.Configurations.Serialize sets from the model's transaction count.
            if (transactions.Count != count)
            {
                throw new CountBroken(".Transactions", count, transactions.Count);
            }
        }
    }
}
