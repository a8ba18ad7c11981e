/*
 * Where a transaction's files go: inside or outside the version folder, for res_mods or for mods.
 */
namespace Most.Modification.Model
{
    public enum TransactionDestination
    {
        unknown = 0,
        res_mods_version_folder = 1,
        mods_version_folder = 2,
        res_mods_outside_version_folder = 3,
        mods_outside_version_folder = 4
    }
}
