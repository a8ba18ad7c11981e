using System;
using System.Windows.Controls;
using Most.UI.Factories;
using Most.UI.Model;
using Most.UI.ViewModel;

namespace Most.UI.View.Application
{
    /// <summary>
    /// Interaction logic for ApplicationStatusView.xaml
    /// </summary>
    public partial class ApplicationStatusView : UserControl
    {
        private ApplicationStatusModel model;

        public ApplicationStatusView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Progress of the application's own download, shared with the state processor.
        /// </summary>
        public Most.Background.Model DownloadProgress { get; } = new Most.Background.Model();

        public ApplicationStatusModel Model
        {
            get => model;
            set
            {
                if (model != value)
                {
                    model = value;
                    // The view model follows the model, so bindings show the new model's state.
                    ViewModel?.Dispose();
                    ViewModel = model == null ? null : new ApplicationStatusViewModel(model, DownloadProgress);
                    ModelChanged?.Invoke(this, value);
                }
            }
        }

        public event EventHandler<ApplicationStatusModel> ModelChanged;

        public ApplicationStatusViewModel ViewModel
        {
            get => DataContext as ApplicationStatusViewModel;
            protected set => DataContext = value;
        }

        /// <summary>
        /// Gives the view a model when it has none yet; an existing model is kept.
        /// </summary>
        public void UpdateModel()
        {
            if (Model == null)
            {
                Model = new ApplicationStatusModel();
            }
        }
    }
}
