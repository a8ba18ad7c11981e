/*
 * Creates the information settings view. Its view model holds the given clients collection, which
 * may be null.
 */
using Most.Engine.Model;

using Most.UI.View.Settings;
using Most.UI.ViewModel.Settings;

namespace Most.UI.Factories
{

   public static class InformationFactory
   {

      public static InformationView View(Clients сlients = null)
      {
         return new InformationView
         {
            ViewModel = new InformationViewModel
            {
               Clients = сlients
            }
         };
      }

   }

}
