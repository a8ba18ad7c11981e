/*
 * Supplies the modifications status model and view model. Build gives a view a new
 * ModificationsStatusModel only when it has none, so an existing model is kept and a null view
 * comes back as null.
 */
using Talritra;

using Most.Background;
using Most.Engine;
using Most.Engine.Model;

using Most.UI.View.Modifications;
using Most.UI.ViewModel;

namespace Most.UI.Factories
{

   public static class ModificationsStatusFactory
   {
      public static ModificationsStatusModel Model() => new ModificationsStatusModel();

      /// <summary>
      /// The view model receives both the status model and the download progress source.
      /// </summary>
      public static ModificationsStatusViewModel ViewModel(ModificationsStatusModel model, Most.Background.Model downloadProgress) => new ModificationsStatusViewModel(model, downloadProgress);

      public static ModificationsStatusView Build(ModificationsStatusView view)
      {
         if(view != null && view.Model == null)
         {
            view.Model = Model();
         }

         return view;
      }

   }

}
