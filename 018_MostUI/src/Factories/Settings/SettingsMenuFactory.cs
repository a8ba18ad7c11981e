/*
 * Builds the settings menu: a fixed list of four items, a handler that processes item choices, and
 * the view hosting the menu. Build only fills in missing parts, so a model, handler or holder the
 * view already has is kept. A null view is returned unchanged.
 */
using Talritra.Control;
using Most.UI.Handlers.Settings;
using Most.UI.Model;
using Most.UI.View.Settings;
using Most.UI.ViewModel.Settings;

namespace Most.UI.Factories.Settings
{
   public static class SettingsMenuFactory
   {
      /// <summary>
      /// The menu shows items in this order: Settings, Updates, Information, TraceRoute.
      /// </summary>
      public static SettingsMenuModel Model() => new SettingsMenuModel
      {
         new MenuItemModel { Name= "Settings.Menu.Item.Settings" },
         new MenuItemModel { Name= "Settings.Menu.Item.Updates"},
         new MenuItemModel { Name= "Settings.Menu.Item.Information"},
         new MenuItemModel { Name= SettingsMenuModel.Names.TraceRoute }
      };

      public static MenuViewModel ViewModel(SettingsMenuModel model = null)
      {
         // A null model gives a null view model rather than an empty one.
         if (model == null)
         {
            return null;
         }

         return new MenuViewModel { Model = model };
      }

      public static SettingsMenuHandlers Handler()
      {
         return new SettingsMenuHandlers
         {
            ItemProcessor = new SettingsMenuItemProcessor()
         };
      }

      /// <summary>
      /// holder is the view the menu belongs to; SettingsMainViewFactory passes the settings main
      /// view itself.
      /// </summary>
      public static SettingsMenuView Build(SettingsMenuView view, IView holder)
      {
         if (view != null)
         {
            if (view.Model == null)
            {
               view.Model = Model();
            }
            if (view.Handler == null)
            {
               view.Handler = Handler();
            }
            if (view.Holder == null)
            {
               view.Holder = holder;
            }
         }

         return view;
      }
   }
}
