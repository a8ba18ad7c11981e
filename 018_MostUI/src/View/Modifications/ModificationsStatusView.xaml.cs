/*
 * Holds a ModificationsStatusModel and makes it the source of bindings through a view model built
 * from it and this view's own DownloadProgress. Assigning Model disposes the old view model and
 * either builds a new one through ModificationsStatusFactory or clears DataContext on null. State,
 * Metrics and CorruptedModification, with their events, pass through to whichever model is
 * current, while IsProlonged passes through to DownloadProgress.
 */
using System;
using System.Windows.Controls;
using Most.UI.Factories;
using Most.UI.ViewModel;
using States = Most.Background.Modifications.States;

namespace Most.UI.View.Modifications
{
    /// <summary>
    /// Interaction logic for ModificationsStatusView.xaml
    /// </summary>
    public partial class ModificationsStatusView : UserControl
    {
        /// <summary>
        /// Compared by reference in the setter, so assigning the same model again keeps the
        /// existing view model instead of rebuilding it.
        /// </summary>
        private ModificationsStatusModel model;

        public ModificationsStatusView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Progress of the modifications download and install, shared with the state processor.
        /// </summary>
        public Most.Background.Model DownloadProgress { get; } = new Most.Background.Model();

        public ModificationsStatusModel Model
        {
            get => model;
            set
            {
                if (model != value)
                {
                    model = value;
                    // The view model follows the model, so bindings show the new model's state.
                    ViewModel?.Dispose();
                    ViewModel = model == null ? null : ModificationsStatusFactory.ViewModel(model, DownloadProgress);
                }
            }
        }

        public ModificationsStatusViewModel ViewModel
        {
            // The view model lives only in DataContext, so this reads null whenever DataContext
            // holds another type, such as one inherited from a parent element.
            get => DataContext as ModificationsStatusViewModel;
            protected set => DataContext = value;
        }

        /// <summary>
        /// These members forward to the model, so they work only once the view has one.
        /// </summary>
        public States State { get => Model.State; set => Model.State = value; }

        /// <summary>
        /// Handlers attach to the model current at subscription; after Model is replaced they stay
        /// on the old one, so subscribers must add again to hear the new model.
        /// </summary>
        public event EventHandler<States> StateChanged
        {
            add => Model.StateChanged += value;
            remove => Model.StateChanged -= value;
        }

        public Most.Modification.Install.Model Metrics { get => Model.Metrics; set => Model.Metrics = value; }

        public event EventHandler<Most.Modification.Install.Model> MetricsChanged
        {
            add => Model.MetricsChanged += value;
            remove => Model.MetricsChanged -= value;
        }

        public string CorruptedModification { get => Model.CorruptedModification; set => Model.CorruptedModification = value; }

        public event EventHandler<string> CorruptedModificationChanged
        {
            add => Model.CorruptedModificationChanged += value;
            remove => Model.CorruptedModificationChanged -= value;
        }

        /// <summary>
        /// Unlike the members above, this works before any model is set, since DownloadProgress is
        /// created with the view.
        /// </summary>
        public bool IsProlonged { get => DownloadProgress.IsProlonged; set => DownloadProgress.IsProlonged = value; }

        public event EventHandler<bool> IsProlongedChanged
        {
            add => DownloadProgress.IsProlongedChanged += value;
            remove => DownloadProgress.IsProlongedChanged -= value;
        }
    }
}
