using Most.UI.Handlers.Menu;
using Most.UI.Model;
using Most.UI.View;
using Most.UI.ViewModel;

namespace Most.UI.Factories
{

	/// <summary>
	/// Builds the main navigation menu: a view model holding three item lists (empty, normal and
	/// downloading) and a handler that processes item choices.
	/// </summary>
	public static class MenuFactory
	{

		/// <summary>
		/// Each call creates new lists, so two view models never share item instances.
		/// </summary>
		public static MenuViewModel ViewModel() => new MenuViewModel { Empty = Model.Empty(), Normal = Model.Normal(), Downloading = Model.Downloading() };

		public static MenuHandlers Handler() => new MenuHandlers { ItemProcessor = new MenuItemHandler() };

		public static MenuView Build(MenuView view)
		{
			// The view model is assigned only when missing, so a menu that is already set up keeps
			// its state.
			if (view != null && view.ViewModel == null)
			{
				view.ViewModel = ViewModel();
			}

			return view;
		}

		public static class Model
		{

			/// <summary>
			/// The list for the Empty state has no items.
			/// </summary>
			public static NavigationMenuModel Empty() => new NavigationMenuModel();

			/// <summary>
			/// Normal lists Clients, Modifications, Calendar and Presets, in that order (MenuItemType).
			/// Downloading offers only Diagnosis.
			/// </summary>
			public static NavigationMenuModel Normal() => new NavigationMenuModel
			{
				new MenuItemModel { Name= "Menu.Item.Clients"},
				new MenuItemModel { Name= "Menu.Item.Modifications"},
				new MenuItemModel { Name= "Menu.Item.Calendar"},
				new MenuItemModel { Name= "Menu.Item.Presets"},
			};

			public static NavigationMenuModel Downloading() => new NavigationMenuModel
			{
				new MenuItemModel { Name= "Menu.Item.Diagnosis"},
			};

		}
	}

}
