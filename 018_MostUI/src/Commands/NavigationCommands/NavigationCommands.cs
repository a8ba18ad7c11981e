/*
 * Implements the main menu's navigation commands. Each ICommand reads shared state from
 * Context.MainView, logs its decision with the values it used, and in Execute checks CanExecute
 * again before making the chosen view the main window's Context. The diagnosis item starts a
 * separate process instead of switching views.
 */
using Talritra;

using Most.Background.Configurations;
using Most.UI.View;

using System;
using System.Windows.Input;

namespace Most.UI.Commands.NavigationCommands
{
    using Model = Most.Background.Configurations.Model;

    public class SelectItem : RoutedCommand
    {
        public SelectItem() : base("Menu.SelectItem", typeof(System.Windows.Window)) { }
    }

    /// <summary>
    /// Opens the client list only while configurations are Done and the modifications view is not
    /// frozen.
    /// </summary>
    public class SelectClientsItem : ICommand
    {
        private const Model.States expected = Model.States.Done;

        public bool CanExecute(object parameter)
        {
            var frozen = Context.MainView.Modifications.IsFrozen;
            var state = Context.MainView.Configurations.State;

            var can = state == Model.States.Done && !frozen;

            Logger.Log($"[Menu:Clients] {can} (Configurations.State. Expected: {Model.States.Done}. Actual: {state}. Frozen: {frozen})");
            return can;
        }

        public void Execute(object parameter)
        {
            // Repeating the check means a direct Execute call, not routed through a command
            // source, still cannot open the view while it is disallowed.
            if (CanExecute(parameter))
            {
                // The menu entry is marked active first, and then the clients view replaces the
                // window's current content.
                Context.MainView.MainWindow.Menu.Clients.IsActive = true;
                Context.MainView.MainWindow.Context = Context.MainView.Clients;
            }
        }

        public event EventHandler CanExecuteChanged;
    }

    public class SelectModificationsItem : ICommand
    {
        private const Model.States expected = Model.States.Done;

        public bool CanExecute(object parameter)
        {
            var client = Context.MainView.Clients.Model.Active;
            var state = Context.MainView.Configurations.State;

            var value = client is not null;
            var hasConfiguration = client?.Configuration is not null;
            var hasModifications = client?.Modifications is not null;
            // Only a boxed true counts as scanning. Null, false or any other parameter keeps the
            // freeze check.
            var scanning = parameter is bool flag && flag;

            // While scanning, the freeze is ignored, so the modifications view can open during a
            // scan.
            var frozen = !scanning && Context.MainView.Modifications.IsFrozen;

            // Needs Done configurations, an active client that has both a configuration and
            // modifications, and no freeze.
            var can = ((state == Model.States.Done) & value & hasConfiguration & hasModifications) && !frozen;

            Logger.Log($"[Menu:Modifications] {can} (Configurations.State. Expected: {Model.States.Done}. Actual: {state}. Client: {value}. Configuration: {hasConfiguration}. Modifications: {hasModifications}. Frozen: {frozen})");
            return can;
        }

        public void Execute(object parameter)
        {
            if (CanExecute(parameter))
            {
                Context.MainView.MainWindow.Menu.Modifications.IsActive = true;
                Context.MainView.MainWindow.Context = Context.MainView.Modifications;
            }
        }

        public event EventHandler CanExecuteChanged;
    }

    public class SelectSettingsItem : ICommand
    {
        private const Model.States expected = Model.States.Done;

        /// <summary>
        /// Like the modifications item, this needs Done configurations and an active client and is
        /// blocked while frozen, but it does not check the client's configuration or modifications.
        /// </summary>
        public bool CanExecute(object parameter)
        {
            var frozen = Context.MainView.Modifications.IsFrozen;
            var state = Context.MainView.Configurations.State;

            var hasClient = Context.MainView.Clients.Model.Active is not null;

            var can = (state == Model.States.Done & hasClient) && !frozen;
            Logger.Log($"[Menu:Settings] {can} (Configurations.State. Expected: {Model.States.Done}. Actual: {state}. Frozen: {frozen})");
            return can;
        }

        public void Execute(object parameter)
        {
            if (CanExecute(parameter))
            {
                // Only the window content changes here; no menu entry is marked active.
                Context.MainView.MainWindow.Context = Context.MainView.Settings;
            }
        }

        public event EventHandler CanExecuteChanged;
    }

    public class SelectDiagnosisItem : ICommand
    {
        /// <summary>
        /// Always available, even while frozen or not Done, because it only starts another
        /// process.
        /// </summary>
        public bool CanExecute(object parameter)
        {
            Logger.Log($"[Menu:Diagnosis]");
            return true;
        }

        public void Execute(object parameter)
        {
            if (CanExecute(parameter))
            {
                // The trace-route argument passed here is the same constant that
                // SettingsMenuCommands.Argument.Process maps to the trace-route settings page.
                var diagnosis = Talritra.Most.Diagnosis.FullPath;
                var argument = Factories.Settings.TraceRouteFactory.Route.Tracing.Argument;

                Process.Run(diagnosis, argument);
            }
        }

        public event EventHandler CanExecuteChanged;
    }
}
