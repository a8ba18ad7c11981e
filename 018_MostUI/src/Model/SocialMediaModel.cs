/*
 * Backs one button for each social media kind: Hint gives a localized tooltip, and ActionCommand
 * opens that kind's address. Unknown kinds get a null hint, and clicking them does nothing.
 */
namespace Most.UI.Model
{
	public class SocialMediaModel
	{
		public string Hint
		{
			get
			{
				switch (Type)
				{
					case SocialMediaType.Forum:
						return Talritra.Resources.Message("Most.Application.SocialMedia.Forum");

					case SocialMediaType.Telegram:
						return Talritra.Resources.Message("Most.Application.SocialMedia.Telegram");

					default:
						return null;
				}
			}
		}

		/// <summary>
		/// A new command object is created on every read of this property.
		/// </summary>
		public System.Windows.Input.ICommand ActionCommand =>
			new Helpers.Infrastructure.RelayCommand(OnMediaClick);

		public SocialMediaType Type { get; }

		public SocialMediaModel(SocialMediaType type) => 
			Type = type;

		private void OnMediaClick()
		{
			var url = GetUrlForSocialMediaType(Type);

			if (url == null)
			{
				return;
			}

			// Goes through the shell, which opens the link in the default browser or app.
			System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(url) { UseShellExecute = true });
		}

		private string GetUrlForSocialMediaType(SocialMediaType type) => 
			type switch
			{
				SocialMediaType.Forum => ForumUrl,
				SocialMediaType.Telegram => TelegramUrl,
				_ => null
			};

		/// <summary>
		/// Static and writable, so a reassignment affects every instance.
		/// </summary>
		public static string TelegramUrl = "https://t.me/example_channel";
		public static string ForumUrl = "https://forum.example/topic/163241-";
	}
}
