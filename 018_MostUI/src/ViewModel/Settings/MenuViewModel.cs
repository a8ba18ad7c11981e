/*
 * Mirrors a SettingsMenuModel as a collection of item view models and exposes the active item's
 * name for binding. Replacing Model disposes and clears the old items and detaches the handler
 * before it builds items for the new model.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using Most.UI.Factories;
using Most.UI.Model;

namespace Most.UI.ViewModel.Settings
{
	public class MenuViewModel : ObservableCollection<MenuItemViewModel>
	{
		private SettingsMenuModel model;
		public SettingsMenuModel Model
		{
			get => model;
			set
			{
				if (model != value)
				{
					Unsubscribe(model);
					model = value;
					Subscribe(model);
				}
			}
		}
		private void Subscribe(SettingsMenuModel model)
		{
			if (model != null)
			{
				foreach (MenuItemModel item in model)
				{
					Add(MenuItemFactory.ViewModel(item));
				}
				model.ActiveChanged += OnActiveChanged;
			}
		}

		private void Unsubscribe(SettingsMenuModel model)
		{
			if (model != null)
			{
				model.ActiveChanged -= OnActiveChanged;
				foreach (var item in this)
				{
					item.Dispose();
				}
				ClearItems();
			}
		}

		/// <summary>
		/// This is null when either Model or its active item is null.
		/// </summary>
		public string ActiveName => Model?.Active?.Name;

		private void OnActiveChanged(object sender, MenuItemModel e)
		{
			OnPropertyChanged(new PropertyChangedEventArgs(nameof(ActiveName)));
		}
	}
}
