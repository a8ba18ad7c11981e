/*
 * Builds the configurations view with its status part filled in, creates its state-processor
 * handler, and picks the configuration that applies to a given client.
 */
using Talritra;
using Talritra.Control.Model;
using Talritra.Application.Model;

using Most.Background;

using Most.Engine.Model;


using Most.UI.View;
using Most.UI.Handlers.Configurations;

namespace Most.UI.Factories
{
   using Configuration = Most.Configuration.Model.Configuration;

   public static class ConfigurationsFactory
   {

      public static ConfigurationsView View()
      {
         ConfigurationsView view = new ConfigurationsView();
         // Build leaves an existing status model alone, so this only fills in a default for the
         // new view.
         ConfigurationStatusFactory.Build(view.Status);

         return view;
      }

      public static ConfigurationsHandlers Handler(ConfigurationsView view)
      {
         return new ConfigurationsHandlers
         {
            StateProcessor = new ConfigurationsStateProcessor
            {
               View = view,
               IsFirstStart = ClientsFactory.IsFirstStart
            }
         };

      }

      public static Configuration Select(Client client)
      {
         Configuration model = null;
         // A null client or an unloaded configurations model gives null.
         // Context.MainView.Configurations itself must be set.
         if (client != null && Context.MainView.Configurations.Model != null)
         {
            // The configuration is chosen by the client's realm.
            model = Context.MainView.Configurations.Model.Actual(client.Realm);
         }
         return model;
      }

   }

}
