using System.Threading;
using System.Threading.Tasks;

namespace Most.UI.Services.ModUpdateDataProvider
{
    /// <summary>
    /// Tells whether the game client is running.
    /// </summary>
    public interface IClientChecker
    {
        Task<bool> IsClientRunningAsync(CancellationToken cancellationToken);
    }
}
