/*
 * Runs the application upgrade state machine for an ApplicationView. Process switches on the State
 * of the view's status model and performs that state's step. It runs when View is assigned and
 * each time the view raises StateChanged. The Upgrade and DownloadUpgrade commands only assign
 * Check or Download. Model, DownloadProgress and State all read through View, so each needs a view
 * to be set.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Input;
using Talritra.Application.Handler;
using Most.Background.Application;
using Most.UI.View;
using Most.UI.View.Application;
using Most.Background;
using Talritra;
using States = Most.Background.Application.Model.States;

namespace Most.UI.Handlers.Application
{
   public class ApplicationStateProcessor : WindowHandler
   {
      ApplicationView view;

      public ApplicationStateProcessor()
      {
        Bindings = new List<CommandBinding>
        {
           new CommandBinding(Talritra.Application.Commands.Upgrade, OnUpgrade),
           new CommandBinding(Talritra.Application.Commands.DownloadUpgrade, OnDownloadUpgrade)
        };
      }

      public override void Dispose()
      {
        // Clearing View first removes the StateChanged subscription from the current view before
        // the base cleanup runs.
        View = null;
        base.Dispose();
      }

      public Most.UI.Model.ApplicationStatusModel Model => View.Status.Model;

      public Most.Background.Model DownloadProgress => View.Status.DownloadProgress;

      public ApplicationView View
      {
         get { return view; }
         set
         {
            // Assigning the same view again does nothing, so Process does not rerun. Assigning
            // null only unsubscribes.
            if (view != value)
            {
               Unsubscribe(view);
               view = value;
               Subscribe(view);
               // A new view gets one Process pass at once, so its current state is acted on
               // without waiting for a change.
               if (view != null)
                  Process();
            }
         }
      }

      void Subscribe(ApplicationView view)
      {
         if (view != null)
         {
            view.StateChanged += OnStateChanged;
         }
      }

      void Unsubscribe(ApplicationView view)
      {
         if (view != null)
         {
            view.StateChanged -= OnStateChanged;
         }
      }

      public States State
      {
         // State lives in the status model, so reading or writing it with no view set throws.
         get { return Model.State; }
         set { Model.State = value; }
      }

      /// <summary>
      /// Both commands only assign State; Process is not called from here.
      /// </summary>
      void OnUpgrade(object sender, ExecutedRoutedEventArgs e) => State = States.Check;

      void OnDownloadUpgrade(object sender, ExecutedRoutedEventArgs e) => State = States.Download;

      void OnStateChanged(object sender, States e) => Process();

      void Process()
      {
         Logger.Log($"=== [Most.UI.Application.Handler.StateProcessor] current state : {State} ===");
         switch (State)
         {
            case States.Repair:
               Repair();
               break;
            case States.Repaired:
               // Repaired has no step of its own. It is rewritten to Check, which is the state
               // that runs the check.
               State = States.Check;
               break;
            case States.Check:
               Check();
               break;
            case States.Upgrade:
            // Upgrade and Download share one step.
            case States.Download:
               Download();
               break;
            case States.Downloaded:
               Setup();
               break;
            case States.Done:
               Done();
               break;
            case States.Unavailable:
               Unavailable();
               break;
            // Each error state sends its own error key, except CheckingGameCenterError, which
            // sends only when the login has recorded errors. These states, InternetError and
            // Invitation all set IsProlonged. Any state not listed does nothing.
            case States.DownloadError:
               Talritra.CAT.Commands.SendError.Execute("App.Download");
               DownloadProgress.IsProlonged = true;
               break;
            case States.CheckingError:
               Talritra.CAT.Commands.SendError.Execute("App.Check");
               DownloadProgress.IsProlonged = true;
               break;
            case States.CheckingGameCenterError:
               if (TalritraGameCenter.Login.ErrorsOccurred)
                  Talritra.CAT.Commands.SendError.Execute("LGC.API.Login");
               DownloadProgress.IsProlonged = true;
               break;
            case States.InternetError:
            case States.Invitation:
               DownloadProgress.IsProlonged = true;
               break;

         }
      }

      void Unavailable()
      {
         Context.MainView.MainWindow.Menu.ViewModel.State = Most.UI.ViewModel.MenuViewModel.States.Empty;
         DownloadProgress.IsProlonged = true;
      }

      void Repair()
      {
         // The main window's context is switched to this view before the storage call, for both
         // Repair and Check.
         Context.MainView.MainWindow.Context = View;
         // Repair is also given the shared clients model.
         Storage.Repair(Model, Context.MainView.Clients.Model);
      }

      void Check()
      {
         Context.MainView.MainWindow.Context = View;
         Storage.Check(Model);
      }

      /// <summary>
      /// The download progress object is handed to Storage along with the status model.
      /// </summary>
      void Download() => Storage.Download(Model, DownloadProgress);

      void Setup()
      {
         // With no upgrade path, the Downloaded state does nothing. Otherwise the installer runs
         // with /SILENT, without the shell, through RunAndClose.
         if (!string.IsNullOrEmpty(_currentApp.Upgrade.Path))
         {
            ProcessStartInfo info = new ProcessStartInfo
            {
               UseShellExecute = false,
               FileName = _currentApp.Upgrade.Path,
               Arguments = "/SILENT"
            };

            _currentApp.RunAndClose(info);
         }
      }

      /// <summary>
      /// Setting the configurations state to Load happens only when the application reaches Done.
      /// </summary>
      void Done() => Context.MainView.Configurations.State = Background.Configurations.Model.States.Load;

   }
}
