namespace Most.UI.Model
{
	/// <summary>
	/// Forum is 0 and Telegram 1; inserting a member shifts the later values.
	/// </summary>
	public enum SocialMediaType
	{
		Forum,
		Telegram
	}
}
