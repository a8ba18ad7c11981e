using System;
using System.Windows.Controls;
using Most.UI.Factories;
using Most.UI.ViewModel;

namespace Most.UI.View.Configurations
{
    /// <summary>
    /// Interaction logic for ConfigurationStatusView.xaml
    /// </summary>
    public partial class ConfigurationStatusView : UserControl
    {
        private ConfigurationStatusModel model;

        public ConfigurationStatusView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Progress of the configurations download, shared with the state processor.
        /// </summary>
        public Most.Background.Model DownloadProgress { get; } = new Most.Background.Model();

        public ConfigurationStatusModel Model
        {
            get => model;
            set
            {
                if (model != value)
                {
                    model = value;
                    // The view model follows the model, so bindings show the new model's state.
                    ViewModel?.Dispose();
                    ViewModel = model == null ? null : ConfigurationStatusFactory.ViewModel(model, DownloadProgress);
                }
            }
        }

        public ConfigurationStatusViewModel ViewModel
        {
            get => DataContext as ConfigurationStatusViewModel;
            protected set => DataContext = value;
        }

        /// <summary>
        /// Reads false while there is no model.
        /// </summary>
        public bool IsFirstStart
        {
            get => Model?.IsFirstStart ?? false;
            set => Model.IsFirstStart = value;
        }

        public bool IsProlonged { get => DownloadProgress.IsProlonged; set => DownloadProgress.IsProlonged = value; }

        public event EventHandler<bool> IsProlongedChanged
        {
            add => DownloadProgress.IsProlongedChanged += value;
            remove => DownloadProgress.IsProlongedChanged -= value;
        }
    }
}
