/*
 * Creates the clients view from raw client data and the set of handlers that act on it. The
 * editing handlers (append, exclude, run) are each handed the Model of Context.MainView.Clients as
 * it is when Handler runs. Context.MainView.Clients must therefore be set first, because its Model
 * is read directly.
 */
using System.Collections.Generic;

using Most.Game.Model.Raw;

using Most.Engine.Handler.Model;
using Most.Engine.Factory.Model;
using Most.UI.Handlers.Clients;
using Most.UI.View.Clients;

namespace Most.UI.Factories
{

   public static class ClientsFactory
   {
      public static ClientsHandlers Handler()
      {
         return new ClientsHandlers
         {
            ActivateClient = new ActivateClient(),
            AppendClient = new AppendClient { Model = Context.MainView.Clients.Model },
            ExcludeClient = new Handlers.Clients.ExcludeClient { Model = Context.MainView.Clients.Model },
            RunClient = new Handlers.Clients.RunClient { Model = Context.MainView.Clients.Model },
            ConfigurationSelector = new Handlers.Clients.ConfigurationSelector
            {
               Clients = Context.MainView.Clients,
               Configurations = Context.MainView.Configurations
            },
            FirstStart = new Handlers.Clients.FirstStart
            {
               View = Context.MainView.Clients,
               IsFirstStart = IsFirstStart,
               HasClients= HasClients
            }
         };
      }

		public static ClientsView View( List<Most.Game.Model.Raw.Client> rawModel)
		{
			return new ClientsView { Model = Clients.Generate(rawModel)};
		}

      public static bool IsFirstStart => !HasClients;

      /// <summary>
      /// A missing Clients view or a null model counts as zero clients, so HasClients is false and
      /// IsFirstStart is true.
      /// </summary>
      public static bool HasClients => ( Context.MainView.Clients?.Model?.Count ?? 0 ) > 0;
   }

}
