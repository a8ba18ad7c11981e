/*
 * Supplies the status model and view model for the configurations view. Build gives a view a new
 * ConfigurationStatusModel only when it has none, so an existing model is kept and a null view
 * comes back as null.
 */
using Talritra;

using Most.Configuration.Model;

using Most.Background;
using Most.Engine;
using Most.Engine.Model;

using Most.UI.View.Configurations;
using Most.UI.ViewModel;
using Most.UI.Model;

namespace Most.UI.Factories
{

   public static class ConfigurationStatusFactory
   {

      public static ConfigurationStatusModel Model() => new ConfigurationStatusModel();
      /// <summary>
      /// The view model receives both the status model and the download progress source.
      /// </summary>
      public static ConfigurationStatusViewModel ViewModel(ConfigurationStatusModel model, Most.Background.Model downloadProgress) => new ConfigurationStatusViewModel(model, downloadProgress);
      public static ConfigurationStatusView Build(ConfigurationStatusView view)
      {
         if (view != null && view.Model == null)
         {
            view.Model = Model();
         }

         return view;
      }


   }
}
