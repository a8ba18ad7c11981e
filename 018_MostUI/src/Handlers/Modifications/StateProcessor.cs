/*
 * Reacts to each state of the modifications view. It starts the installation on Install and
 * switches the main menu to its downloading look while installing. It reports completed installs,
 * access errors and corrupted files, and restores the menu in resting states. Process runs when a
 * view is attached and on every StateChanged; IsProlongedChanged only touches the menu. Client,
 * Model and DownloadProgress read through View without null checks, so states that use them need a
 * view with a model and status.
 */
using Talritra.Application;
using Most.Background.Modifications;
using Most.UI.View;
using Most.UI.ViewModel;
using Most.Background;
using Most.Engine.Model;
using Talritra;
using static Talritra.CAT.Commands;

namespace Most.UI.Handlers.Modifications
{
    using Client = Most.Engine.Model.Client;

    public class StateProcessor
    {
        private ModificationsView view;

        #region Properties
        public ModificationsView View
        {
            get { return view; }
            set
            {
                if (!ReferenceEquals(view, value))
                {
                    Unsubscribe(view);
                    view = value;
                    Subscribe(view);
                    Process();
                }
            }
        }

        private void Subscribe(ModificationsView view)
        {
            if (view != null)
            {
                view.StateChanged += OnStateChanged;
                view.IsProlongedChanged += OnIsProlongedChanged;
            }
        }

        private void Unsubscribe(ModificationsView view)
        {
            if (view != null)
            {
                view.IsProlongedChanged -= OnIsProlongedChanged;
                view.StateChanged -= OnStateChanged;
            }
        }

        public ModificationsStatusModel Model => View.Status.Model;

        public Background.Model DownloadProgress => View.Status.DownloadProgress;

        public Client Client => View.Model.Client;

        public ConfigurationsView Configurations { get; set; }

        public States State
        {
            // Reports Unknown while no view is attached.
            get { return View?.State ?? States.Unknown; }
            set
            {
                if (View != null)
                {
                    View.State = value;
                }
            }
        }

        /// <summary>
        /// Reads the backing field directly; the result matches View.IsProlonged.
        /// </summary>
        public bool IsProlonged => view?.IsProlonged ?? false;
        #endregion

        #region Event Handlers
        private void OnStateChanged(object sender, States e)
        {
            Process();
        }

        private void OnIsProlongedChanged(object sender, bool e)
        {
            // The new flag value is not checked; any change while Installing sets the menu to
            // Downloading.
            Downloading();
        }
        #endregion

        #region Private Methods
        private void Downloading()
        {
            // Outside Installing, the menu is left unchanged.
            if (State == States.Installing)
            {
                Context.MainView.MainWindow.Menu.ViewModel.State = MenuViewModel.States.Downloading;
            }
        }

        private void Process()
        {
            // Logged on every pass, including a nested pass caused by setting State inside
            // Process.
            Logger.Log($"=== [Most.UI.Modifications.Handler.{nameof(StateProcessor)}] current state : {State} ===");

            switch (State)
            {
                case States.Install:
                    // The installation starts only here, with the view's status model and download
                    // progress passed in.
                    Storage.Install(Client, Model, DownloadProgress);
                    break;

                case States.Installing:
                    Downloading();
                    break;

                case States.Installed:
                    // This assignment can raise StateChanged and run Process again with Ready,
                    // resetting the menu, before the installation report below is sent.
                    State = States.Ready;
                    // Modification names are read after the state reset above, then sent as the
                    // completed-install report.
                    var mods = Client.GetModificationsNames();
                    var details = Talritra.CAT.Factory.Action.ModsWasInstalled.Generate(Client, mods);
                    Talritra.CAT.Commands.ModsWasInstalled.Execute(details);
                    break;

                case States.AccessDenied:
                    // Access denied is reported as an error with the key "App.Access" and the
                    // client.
                    var err2 = Talritra.CAT.Factory.Error.Most.Generate("App.Access", Client);
                    SendError.Execute(err2);
                    break;

                case States.Corrupted:
                    var mods4 = Client.GetModificationsNames();
                    var cm = Model.CorruptedModification;
                    // The corrupted-modification report includes the client's modification names
                    // and the model's CorruptedModification.
                    var err4 = Talritra.CAT.Factory.Error.Most.Generate("Mods.Install", Client, mods4, cm);
                    SendError.Execute(err4);
                    break;

                case States.Ready:
                case States.InternetError:
                case States.CancelledByUser:
                    // These resting states return the menu to Normal, ending the downloading look.
                    // Unknown, Changed and any other states leave the menu as it is.
                    Context.MainView.MainWindow.Menu.ViewModel.State = MenuViewModel.States.Normal;
                    break;
            }
        }
        #endregion
    }
}
