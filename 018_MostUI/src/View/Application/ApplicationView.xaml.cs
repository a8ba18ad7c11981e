using System;
using System.Windows.Controls;
using States = Most.Background.Application.Model.States;

namespace Most.UI.View.Application
{
    /// <summary>
    /// Interaction logic for ApplicationView.xaml
    /// </summary>
    public partial class ApplicationView : UserControl
    {
        public Handlers.Application.ApplicationHandlers Handler;

        public ApplicationView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// These members forward to the Status control declared in XAML, so they work only after
        /// InitializeComponent and once the status has a model.
        /// </summary>
        public States State { get => Status.Model.State; set => Status.Model.State = value; }

        public event EventHandler<States> StateChanged
        {
            add => Status.Model.StateChanged += value;
            remove => Status.Model.StateChanged -= value;
        }

        public bool IsProlonged { get => Status.DownloadProgress.IsProlonged; set => Status.DownloadProgress.IsProlonged = value; }

        public event EventHandler<bool> IsProlongedChanged
        {
            add => Status.DownloadProgress.IsProlongedChanged += value;
            remove => Status.DownloadProgress.IsProlongedChanged -= value;
        }
    }
}
