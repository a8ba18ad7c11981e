/*
 * Gives a languages view the application's language list if it has no model yet. A null view is
 * returned unchanged.
 */
using Most.UI.View;

using Talritra;
using Talritra.Application;

namespace Most.UI.Factories
{

	public static class LanguagesFactory
	{

		public static LanguagesView Build(LanguagesView view)
		{
			if (view != null && view.Model == null)
			{
				view.Model = Language.Languages;
			}

			return view;
		}
	}

}
