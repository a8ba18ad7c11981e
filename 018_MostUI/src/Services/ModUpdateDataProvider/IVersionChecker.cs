using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Most.UI.Services.ModUpdateDataProvider
{
    /// <summary>
    /// Lists the local and remote mod-pack versions and the installed client's version.
    /// </summary>
    public interface IVersionChecker
    {
        List<string> FindAllLocalVersions();
        Task<List<string>> FindAllRemoteVersionsAsync(CancellationToken cancellationToken);
        string GetMaxValidVersion(List<string> versions);
        int CompareVersions(string version1, string version2);
        Task<string> GetInstalledClientVersionAsync();
    }
}
