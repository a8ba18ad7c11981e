namespace Most.UI.View.Presets
{
    using System.Windows.Controls;

    /// <summary>
    /// Логика взаимодействия для PresetCompositionView.xaml
    /// </summary>
    public partial class PresetCompositionView : UserControl
    {
        /// <inheritdoc />
        public PresetCompositionView()
        {
            // Loads the XAML markup, which creates the Mods items control.
            this.InitializeComponent();
        }
    }
}
