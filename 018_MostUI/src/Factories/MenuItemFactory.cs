/*
 * Wraps a menu item model in a new MenuItemViewModel and does nothing else.
 */
using Most.UI.Model;

namespace Most.UI.Factories
{

    public static class MenuItemFactory
    {

        public static ViewModel.MenuItemViewModel ViewModel(MenuItemModel model) => new ViewModel.MenuItemViewModel { Model = model };

    }

}
