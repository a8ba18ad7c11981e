namespace Most.Common.Enums.States
{
	/// <summary>
	/// State of the selected game client as shown on the play panel.
	/// </summary>
	public enum ClientPlayStatus
	{
		Unknown,
		EmptyConfig,
		ConfigIsOlder,
		ConfigIsNewer,
		Normal,
		NoSuitable,
		Obsolete,
		Play,
		UPDATEMOST,

		/// <summary>
		/// The presets page's name for Normal: a client is chosen and its configuration matches it.
		/// </summary>
		ReadyForPlay = Normal
	}
}
