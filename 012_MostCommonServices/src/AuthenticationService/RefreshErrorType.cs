namespace Most.Common.Services.AuthenticationService
{
	/// <summary>
	/// Outcome of a token refresh; only InvalidRefreshToken ends the session.
	/// </summary>
	public enum RefreshErrorType
	{
		Success,
		InvalidRefreshToken,
		ServerError,
		Timeout,
		NetworkError
	}
}
