namespace Most.Common.Enums.States
{
	/// <summary>
	/// Sign-in state. The service sets the first group; the sign-in dialog reads the same values
	/// under its own names, which stand for the error states it shows.
	/// </summary>
	public enum AuthenticationState
	{
		None,
		InProgress,
		WaitForBrowser,
		PowSolving,
		CaptchaNeeded,
		IncorrectCaptcha,
		TwoFactorCodeNeeded,
		IncorrectTwoFactorCode,
		IncorrectLoginPassword,
		AccountBanned,
		AccountNotActivated,
		AccountLoginTemporaryLocked,
		Failed,
		Success,

		AuthenticationFailed = Failed,
		CaptchaRequired = IncorrectCaptcha,
		TwoFactorRequired = IncorrectTwoFactorCode,
		ProfileBanned = AccountBanned,
		ProfileNotActivated = AccountNotActivated,
		TemporaryBlocked = AccountLoginTemporaryLocked
	}

	/// <summary>
	/// Challenge answered with a sign-in request. The dialog's MODULE is the captcha it shows.
	/// </summary>
	public enum ChallengeType
	{
		None,
		Pow,
		Captcha,

		NONE = None,
		MODULE = Captcha
	}

	/// <summary>
	/// Outside sign-in provider. NONE means no browser sign-in is under way.
	/// </summary>
	public enum ExternalServiceType
	{
		NONE,
		Vkontakte,
		Yandex,
		Sber,
		PhoneNumber,
		TalritraAccount,

		VK = Vkontakte,
		YANDEX = Yandex,
		SBER = Sber,
		PHONE = PhoneNumber,
		TALRITRA = TalritraAccount
	}
}
