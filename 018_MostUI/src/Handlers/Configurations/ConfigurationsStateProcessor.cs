using System;
using Talritra;
using Most.UI.View;
using Most.UI.ViewModel;
using Storage = Most.Background.Configurations.Storage;
using States = Most.Background.Configurations.Model.States;

namespace Most.UI.Handlers.Configurations
{
    /// <summary>
    /// Drives the configurations: load the local cache, bring it up to date from the server (or
    /// download it whole when there is none), share the common files, then Done. Each state change
    /// reported by the view runs one step.
    /// </summary>
    public class ConfigurationsStateProcessor : IDisposable
    {
        private ConfigurationsView view;

        /// <summary>
        /// Set once the loaded cache is known to be current, so the next Loaded goes on to sharing
        /// instead of updating again.
        /// </summary>
        private bool isUpToDate;

        public void Dispose()
        {
            View = null;
        }

        public ConfigurationStatusModel Model => View.Status.Model;

        public Most.Background.Model DownloadProgress => View.Status.DownloadProgress;

        public ConfigurationsView View
        {
            get { return view; }
            set
            {
                if (view != value)
                {
                    Unsubscribe(view);
                    view = value;
                    Subscribe(view);
                    if (view != null)
                        Process();
                }
            }
        }

        public bool IsFirstStart
        {
            get { return View?.IsFirstStart ?? false; }
            set
            {
                if (View != null)
                {
                    View.IsFirstStart = value;
                }
            }
        }

        public States State
        {
            get { return Model.State; }
            set { Model.State = value; }
        }

        void Subscribe(ConfigurationsView view)
        {
            if (view != null)
            {
                view.StateChanged += OnStateChanged;
            }
        }

        void Unsubscribe(ConfigurationsView view)
        {
            if (view != null)
            {
                view.StateChanged -= OnStateChanged;
            }
        }

        void OnStateChanged(object sender, States e) => Process();

        void Process()
        {
            Logger.Log($"=== [Most.UI.Configurations.Handler.StateProcessor] current state : {State} ===");
            switch (State)
            {
                case States.Load:
                case States.LoadManual:
                    // At start-up the window goes on from the application status to the download
                    // status; a later reload (an update) leaves the page shown as it is.
                    if (Context.MainView.MainWindow.Context == Context.MainView.Application)
                        Context.MainView.MainWindow.Context = View;
                    Storage.Load(Model);
                    break;
                case States.Loaded:
                    View.Model = Storage.Model;
                    if (isUpToDate)
                        Storage.Share(Model, DownloadProgress);
                    else
                        Storage.Update(View.Model, Model, DownloadProgress);
                    break;
                case States.LoadError:
                    if (isUpToDate)
                    {
                        // The cache was just downloaded or updated and still cannot be read.
                        Talritra.CAT.Commands.SendError.Execute("Configurations.Load");
                        DownloadProgress.IsProlonged = true;
                        break;
                    }
                    // No usable local cache (first start or damaged): the whole set is downloaded.
                    Storage.Download(Model, DownloadProgress);
                    break;
                case States.Downloaded:
                case States.Updated:
                    isUpToDate = true;
                    State = States.Load;
                    break;
                case States.UpdateManual:
                    isUpToDate = false;
                    Storage.Update(View.Model, Model, DownloadProgress);
                    break;
                case States.Shared:
                    IsFirstStart = false;
                    State = States.Done;
                    break;
                case States.Done:
                    // The status page is left for the active client's modifications, or for the
                    // client list when they cannot be shown (no client or no configuration yet).
                    if (Context.MainView.MainWindow.Context != View)
                        break;
                    if (Commands.NavigationMenuCommands.SelectModificationsItem.CanExecute(null))
                        Commands.NavigationMenuCommands.SelectModificationsItem.Execute(null);
                    else
                        Commands.NavigationMenuCommands.SelectClientsItem.Execute(null);
                    break;
                case States.DownloadError:
                    Talritra.CAT.Commands.SendError.Execute("Configurations.Download");
                    DownloadProgress.IsProlonged = true;
                    break;
                case States.UpdateError:
                    Talritra.CAT.Commands.SendError.Execute("Configurations.Update");
                    DownloadProgress.IsProlonged = true;
                    break;
                case States.ShareError:
                    Talritra.CAT.Commands.SendError.Execute("Configurations.Share");
                    DownloadProgress.IsProlonged = true;
                    break;
                case States.InternetError:
                case States.Corrupted:
                case States.CheckingGameCenterError:
                    DownloadProgress.IsProlonged = true;
                    break;
            }
        }
    }
}
