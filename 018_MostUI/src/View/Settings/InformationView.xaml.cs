using System.Windows.Controls;
using Most.UI.ViewModel.Settings;

namespace Most.UI.View.Settings
{
    /// <summary>
    /// Interaction logic for InformationView.xaml: versions, the report and the video cache.
    /// </summary>
    public partial class InformationView : UserControl
    {
        public InformationView()
        {
            InitializeComponent();
        }

        public InformationViewModel ViewModel
        {
            get => DataContext as InformationViewModel;
            set => DataContext = value;
        }
    }
}
