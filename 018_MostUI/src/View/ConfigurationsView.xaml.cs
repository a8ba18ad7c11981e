/*
 * Code-behind for a configurations user control that holds a Configurations model and relays state
 * through its Status element. Setting Model raises ModelChanged on the UI thread. State,
 * IsFirstStart, IsProlonged and their events pass straight through to Status or its model.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using static Most.Background.Configurations.Model;
using Most.Configuration.Model;
using Most.UI.Handlers.Configurations;
using Most.UI.View.Configurations;

namespace Most.UI.View
{
    /// <summary>
    /// Interaction logic for ConfigurationsView.xaml
    /// </summary>
    public partial class ConfigurationsView : UserControl
    {
        /// <summary>
        /// Written under a lock in the setter, but the getter reads it without one.
        /// </summary>
        private global::Most.Configuration.Model.Configurations model;

        public ConfigurationsHandlers Handler;

        public ConfigurationsView()
        {
            InitializeComponent();
        }

        public global::Most.Configuration.Model.Configurations Model
        {
            get
            {
                return model;
            }

            set
            {
                // The lock makes the compare and assign a single step against concurrent sets;
                // assigning the same instance returns without raising the event.
                lock (this)
                {
                    if (model == value)
                    {
                        return;
                    }
                    model = value;
                }
                System.Windows.Application application = System.Windows.Application.Current;
                // Without a running WPF Application the new model is stored, but no ModelChanged
                // is raised.
                if (application == null)
                {
                    return;
                }

                // Invoke runs the handlers on the UI thread and blocks until they finish. The lock
                // is released first, so a UI-thread set does not wait on a thread that waits on it.
                application.Dispatcher.Invoke(new Action(() => ModelChanged?.Invoke(this, value)));
            }
        }

        public event EventHandler<global::Most.Configuration.Model.Configurations> ModelChanged;

        public States State { get => Status.Model.State; set => Status.Model.State = value; }

        /// <summary>
        /// Add and remove forward to Status.Model, so handlers subscribe on that model directly.
        /// </summary>
        public event EventHandler<States> StateChanged
        {
            add => Status.Model.StateChanged += value;
            remove => Status.Model.StateChanged -= value;
        }

        public bool IsFirstStart { get => Status.IsFirstStart; set => Status.IsFirstStart = value; }

        public bool IsProlonged { get => Status.IsProlonged; set => Status.IsProlonged = value; }

        public event EventHandler<bool> IsProlongedChanged
        {
            add => Status.IsProlongedChanged += value;
            remove => Status.IsProlongedChanged -= value;
        }
    }
}
