/*
 * Builds the view model and handler set used by ClientPlayView. ViewModel pairs a client model
 * with a play status computed once, from the client and from the shared
 * Context.MainView.Configurations state as they are at that moment. Handler wires a
 * ClientChangedHandler to the given view.
 */
using Talritra;

using Most.UI.View.Client;
using Most.UI.Handlers.Client;

namespace Most.UI.Factories
{

   public static class ClientPlayFactory
   {

      public static ViewModel.ClientPlayViewModel ViewModel(Engine.Model.Client model) => new ViewModel.ClientPlayViewModel { Model = model, Status = Status(model) };

      public static ClientPlayHandlers Handler(ClientPlayView view)
      {
         return new ClientPlayHandlers
         {
            ClientChanged = new ClientChangedHandler(view)
         };
      }

      /// <summary>
      /// Unknown is the result when there is no model, when configurations are not Done, or when
      /// either version is missing. A missing Configurations view counts as Unknown.
      /// </summary>
      static Common.Enums.States.ClientPlayStatus Status(Engine.Model.Client model)
      {
         Common.Enums.States.ClientPlayStatus status = Common.Enums.States.ClientPlayStatus.Unknown;
         if(model != null)
         {
            // The shared configuration state gates everything below: any state other than Done
            // keeps the result Unknown, even for a complete client.
            Background.Configurations.Model.States config = Context.MainView.Configurations?.State ?? Background.Configurations.Model.States.Unknown;
            if (model != null && config == Background.Configurations.Model.States.Done)
            {
               // EmptyConfig returns early, before the versions are read, so an empty model never
               // gets a version-based status.
               if (model.IsEmpty)
               {
                  return Common.Enums.States.ClientPlayStatus.EmptyConfig;
               }

               string clientVersion = model.Version;
               string configVersion = model.Configuration?.Version;

               if (!string.IsNullOrEmpty(clientVersion) && !string.IsNullOrEmpty(configVersion))
               {
                 // The sign of the comparison sets the status, named from the configuration's
                 // side: positive gives ConfigIsOlder, negative ConfigIsNewer, and zero Normal.
                 int compareResult = Version.Compare(clientVersion, configVersion);
                 if (compareResult > 0)
                 {
                    status = Common.Enums.States.ClientPlayStatus.ConfigIsOlder;
                 }
                 else if (compareResult < 0)
                 {
                    status = Common.Enums.States.ClientPlayStatus.ConfigIsNewer;
                 }
                 else
                 {
                    status = Common.Enums.States.ClientPlayStatus.Normal;
                 }
               }
            }
         }

         return status;
      }

   }

}
