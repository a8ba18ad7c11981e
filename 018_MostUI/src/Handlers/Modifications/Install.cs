/*
 * Handles the modifications panel's commands: install, uninstall, selecting and deselecting item
 * groups, copying a client summary to the clipboard, and recomputing the state. Install and
 * uninstall first run the running-client check through KillClient and stop on any answer other
 * than Yes. Selection commands do nothing while the view is read-only. View must be set before
 * these commands run, because most handlers dereference it without a check.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Talritra.Application;
using Talritra.Application.Handler;
using Most.Common.Services.ConflictResolver;
using Most.UI.Commands;
using Most.UI.Helpers;
using Most.UI.Model;
using Most.UI.View;
using Most.UI.ViewModel;
using Most.Game.Model;
using Most.Engine.Model;
using Most.Background.Modifications;
using Most.Engine.Factory.Model;
using Talritra;
using Talritra.Model;

namespace Most.UI.Handlers.Modifications
{
    /// <summary>
    /// Обработка состояний управляющих установкой
    /// </summary>
    public class Install : WindowHandler
    {
        /// <summary>
        /// Обработчики событий
        /// </summary>
        public Clients.KillClient KillClient;

        /// <summary>
        /// Shows the confirmation question that comes before the running-client check on uninstall.
        /// </summary>
        public Uninstall Uninstall;

        /// <summary>
        /// Resolved anew on each access; the only use calls it with a null-conditional, so a
        /// missing resolver skips the reset.
        /// </summary>
        private IConflictResolver _conflictResolver => ServiceLocator.GetService<IConflictResolver>();

        #region Constructors
        /// <summary>
        /// Инициализация полей
        /// </summary>
        public Install()
        {
            KillClient = new Clients.KillClient();
            Uninstall = new Uninstall();

            Bindings = new System.Collections.Generic.List<CommandBinding>
            {
                new CommandBinding(ModificationsCommands.InstallModifications, OnInstall),
                new CommandBinding(ModificationsCommands.UninstallModifications, OnUninstall),
                new CommandBinding(ModificationsCommands.SelectModifications, OnSelect),
                new CommandBinding(ModificationsCommands.DeselectModifications, OnDeselect, CanDeselect),
                new CommandBinding(ModificationsCommands.CopyModificationsToClipboard, OnCopyModificationsToClipboard),
                new CommandBinding(ModificationsCommands.ContinueModifications, OnContinue)
            };
        }
        #endregion

        #region Properties

        public ModificationsView View { get; set; }

        /// <summary>
        /// Модификации которыми управляем
        /// </summary>
        public Engine.Model.Modifications Model => View?.Model;

        /// <summary>
        /// Именнованные наборы модификаций
        /// </summary>
        public System.Collections.Generic.HashSet<string> Names => View?.Client?.Configuration?.Names;

        /// <summary>
        /// Правила построения хеш-кодов
        /// </summary>
        public HashCodeRules HashCodeRules => View?.Client?.Configuration?.HashCodeRules;

        #endregion

        #region Private methods

        /// <summary>
        /// This async void command handler returns to WPF at the first await; the rest runs after
        /// the dialog closes.
        /// </summary>
        private async void OnInstall(object sender, ExecutedRoutedEventArgs e)
        {
            var client = View.Client;

            if (client == null)
                return;

            var result = await KillClient.CheckClientAndShowDialogIfNeededAsync(client, MessageBoxButton.YesNo, process => Talritra.Process.Kill(process));

            // Any result other than Yes, such as No, cancels the installation.
            if (result != MessageBoxResult.Yes)
                return;

            // Installation is started indirectly: DoInstall switches the view to Install,
            // and StateProcessor runs Storage.Install on that state.
            DoInstall(this, EventArgs.Empty);
        }

        private async void OnUninstall(object sender, ExecutedRoutedEventArgs e)
        {
            // The client comes from the command parameter, not from View, so uninstall works for
            // any client row that passes its view model.
            if (!(e.Parameter is ClientViewModel viewModel))
                return;

            var client = viewModel.Client;

            if (client == null)
                return;

            // Two confirmations run in sequence: the uninstall question, then the running-client
            // check. Refusing either one stops the uninstall.
            var result3 = await Uninstall.ShowAsync(client);

            if (result3 != MessageBoxResult.Yes)
            {
                return;
            }

            var result = await KillClient.CheckClientAndShowDialogIfNeededAsync(client, MessageBoxButton.YesNo, process => Talritra.Process.Kill(process));

            if (result != MessageBoxResult.Yes)
                return;

            // The conflict resolver is reset before uninstalling.
            _conflictResolver?.Reset();

            Engine.Factory.Model.Modifications.Actual.Uninstall(client);
        }

        private void OnSelect(object sender, ExecutedRoutedEventArgs e)
        {
            if (View.IsReadOnly)
                return;

            if (e.Parameter is ModificationsItemViewModel item)
            {
                // The status change is bracketed by Suspend and Resume on the same item.
                item.Suspend();
                item.SetStatus();
                item.Resume();
            }
        }

        private void OnDeselect(object sender, ExecutedRoutedEventArgs e)
        {
            if (View.IsReadOnly)
                return;

            if (e.Parameter is ModificationsItemViewModel item)
            {
                item.Suspend();
                item.ResetStatus();
                item.Resume();
            }
        }

        /// <summary>
        /// CanExecuteRoutedEventArgs.CanExecute starts as false, so every early return disables
        /// Deselect. It is enabled only when at least one modification in the item is checked.
        /// </summary>
        private void CanDeselect(object sender, CanExecuteRoutedEventArgs e)
        {
            if (View.IsReadOnly)
                return;

            var client = View.Client;
            var model = View.Model;

            if ((client == null) || (model == null))
                return;
           
            if (e.Parameter is ModificationsItemViewModel item)
            {
                e.CanExecute = item.Any(mod => mod.IsChecked);
            }
        }

        private void OnCopyModificationsToClipboard(object sender, ExecutedRoutedEventArgs e)
        {
            var client = (e.Parameter as ClientViewModel)?.Client;

            if (client == null)
                return;

            // e.Parameter is cast twice, once as ClientViewModel for the client and once as
            // ModificationGroupsModel for the groups. The second cast yields null unless the same
            // object is also a ModificationGroupsModel.
            ClipboardHelper.Copy(client.Title, client.Platform.LocalizedName(), client.Path, client.Modifications.Actual.Timestamp, e.Parameter as ModificationGroupsModel);
        }

        private void OnContinue(object sender, ExecutedRoutedEventArgs e)
        {
            if (View != null)
            {
                Most.Modification.Install.Model metrics;

                // Recomputes from the current model, configured names and hash rules. Metrics is
                // stored before State, so handlers of the state change read the new metrics.
                var state = Factories.ModificationsFactory.State(Model, Names, HashCodeRules, out metrics);

                View.Metrics = metrics;
                View.State = state;
            }
        }
        #endregion

        #region Private Method
        /// <summary>
        /// Any exception from the state change, including one thrown by StateChanged handlers, is
        /// caught and discarded here.
        /// </summary>
        private void DoInstall(object x, EventArgs parameter)
        {
            try
            {
                View.State = States.Install;
            }
            catch (System.Exception)
            {
            }
        }
        #endregion
    }
}
