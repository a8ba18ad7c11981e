using System.Threading.Tasks;

namespace Most.Common.Services.AuthenticationService
{
	/// <summary>
	/// Keeps the signed-in session between runs. LogFormat is the prefix format its log lines use.
	/// </summary>
	public interface ISessionStorage
	{
		string LogFormat { set; }
		Task SaveSessionAsync(UserSession session);
		/// <summary>
		/// Null when nothing is saved or the saved data cannot be read.
		/// </summary>
		Task<UserSession> LoadSessionAsync();
		Task ClearSessionAsync();
	}
}
