/*
 * Implements the settings page's sub-menu commands. Each select item is always executable and logs
 * its name; it marks its menu entry active and puts the matching view from Context.SettingsContext
 * into the menu holder. The trace-route item also restarts tracing when reopened, and SelectItem
 * and CopyTraceRouteToClipboard are routed commands with no logic of their own.
 */
using Talritra;

using System;
using System.Windows.Input;

namespace Most.UI.Commands.SettingsCommands
{
    public class SelectItem : RoutedCommand
    {
        public SelectItem() : base("Settings.Menu.SelectItem", typeof(System.Windows.Window)) { }
    }

    public class SelectInformationItem : ICommand
    {
        public bool CanExecute(object parameter)
        {
            Logger.Log($"[Settings.Menu:Information]");
            return true;
        }

        public void Execute(object parameter)
        {
            // CanExecute always returns true, so this check only adds a log entry before the
            // switch.
            if (CanExecute(parameter))
            {
                Context.SettingsContext.SettingsMenuView.Model.Information.IsActive = true;
                Context.SettingsContext.SettingsMenuView.Holder.Context = Context.SettingsContext.InformationView;
            }
        }

        public event EventHandler CanExecuteChanged;
    }

    public class SelectSettingsItem : ICommand
    {
        public bool CanExecute(object parameter)
        {
            Logger.Log($"[Settings.Menu:Settings]");
            return true;
        }

        public void Execute(object parameter)
        {
            if (CanExecute(parameter))
            {
                Context.SettingsContext.SettingsMenuView.Model.Settings.IsActive = true;
                Context.SettingsContext.SettingsMenuView.Holder.Context = Context.SettingsContext.SettingsView;
            }
        }

        public event EventHandler CanExecuteChanged;
    }

    public class SelectUpdatesItem : ICommand
    {
        public bool CanExecute(object parameter)
        {
            Logger.Log($"[Settings.Menu:Updates]");
            return true;
        }

        public void Execute(object parameter)
        {
            if (CanExecute(parameter))
            {
                Context.SettingsContext.SettingsMenuView.Model.Updates.IsActive = true;
                Context.SettingsContext.SettingsMenuView.Holder.Context = Context.SettingsContext.UpdatesView;
            }
        }

        public event EventHandler CanExecuteChanged;
    }

    public class SelectTraceRouteItem : ICommand
    {
        public bool CanExecute(object parameter)
        {
            Logger.Log($"[Settings.Menu:TraceRoute]");
            return true;
        }

        public void Execute(object parameter)
        {
            if (CanExecute(parameter))
            {
                Context.SettingsContext.SettingsMenuView.Model.TraceRoute.IsActive = true;
                Context.SettingsContext.SettingsMenuView.Holder.Context = Context.SettingsContext.TraceRouteView;

                // Returning to the page restarts tracing. Any state other than Trace or Tracing,
                // including a finished or failed trace, is set back to Trace, while a trace
                // already Trace or Tracing is left as is.
                var model = Context.SettingsContext.TraceRouteView.Model;
                // A null model skips the reset, and the trace-route view is still shown.
                if (model is not null
                    && model.State is not Background.TraceRoute.Model.States.Trace
                    && model.State is not Background.TraceRoute.Model.States.Tracing)
                {
                    model.State = Background.TraceRoute.Model.States.Trace;
                }
            }
        }

        public event EventHandler CanExecuteChanged;
    }

    public class CopyTraceRouteToClipboard : RoutedCommand
    {
        public CopyTraceRouteToClipboard() : base("TraceRoute.CopyToClipboard", typeof(System.Windows.Window)) { }
    }
}
