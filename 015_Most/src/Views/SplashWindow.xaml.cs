/*
 * Shows the splash window with the assembly's title and version, and once the window has loaded,
 * asks the decoration service to decorate it as a splash screen. Through IHasDecoratorPanel it
 * gives the service its Decorator panel and a way to hide the default content.
 */
using Talritra;
using Talritra.Interfaces;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;


namespace Most.Views
{
    /// <summary>
    /// Interaction logic for SplashWindow.xaml
    /// </summary>
    public partial class SplashWindow : Window, IHasDecoratorPanel
    {
        private IDecorationService _decorationService => ServiceLocator.GetService<IDecorationService>();

        public SplashWindow()
        {
            InitializeComponent();

            var applicationInfo = new AssemblyInfo();
            Title = applicationInfo.Title;
            VersionText.Text = applicationInfo.Version;

            Loaded += OnLoaded;
        }

        private void OnLoaded(object sender,RoutedEventArgs e)
        {
            _decorationService.Decorate(this);
        }

        public DecorationType DecorationType => DecorationType.SplashScreen;

        public Panel DecoratorPanel => Decorator;

        public void HideDefaultSplash()
        {
            // Collapsing the default content and making both backgrounds transparent leaves only
            // the decoration visible.
            MainContent.Visibility = Visibility.Collapsed;
            MainGrid.Background = Brushes.Transparent;
            Background = Brushes.Transparent;
        }
    }
}
