/*
 * Describes the installed Most app, with its data id upper-cased, and returns null when it is not
 * installed. Name is the app id of Most registrations.
 */
using Model = Talritra.CAT.Model;

namespace Talritra.CAT.Factory
{
	public static class Most
	{
		public const string Name = "YOUR_APP_ID";

		public static Model.Most Generate()
		{
			if (!Talritra.Most.IsInstalled)
			{
				return null;
			}

			return new Model.Most
			{
				version = Talritra.Most.Version,
				path = Talritra.Most.Path,
				data = new Model.Most.Data
				{
					id = Talritra.Most.Data.Id.ToString().ToUpper(),
					path = Talritra.Most.Data.Path
				}
			};
		}
	}
}
