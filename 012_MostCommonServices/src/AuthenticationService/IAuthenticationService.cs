using Most.Common.Enums.States;
using System;
using System.ComponentModel;
using System.Threading.Tasks;

namespace Most.Common.Services.AuthenticationService
{
	/// <summary>
	/// Sign-in to the game account: password with two-factor code and challenges, browser sign-in
	/// through an outside provider, restoring the saved session and logging out.
	/// </summary>
	public interface IAuthenticationService : INotifyPropertyChanged
	{
		UserSession UserSession { get; }
		AuthenticationState AuthState { get; }
		bool IsAuthenticated { get; }
		bool IsSessionRestoringNow { get; }
		ExternalServiceType ExternalType { get; }

		Task<bool> AuthenticateAsync(string username, string password, bool rememberUser, string challengeCode, string twoFactorCode, ChallengeType challengeType = ChallengeType.None, bool firstAuthCall = false);
		Task<bool> AuthenticateExternalAsync(ExternalServiceType serviceType);
		Task LogoutAsync();
		Task<bool> RestoreUserSessionAsync();
		Task RefreshCaptchaAsync();
		void CancelAuth();

		event EventHandler<string> OnCaptchaReceived;
		event EventHandler OnAuthenticated;
		event EventHandler OnLogout;
		event EventHandler<string> OnInternalWebViewOpenUrl;
	}
}
