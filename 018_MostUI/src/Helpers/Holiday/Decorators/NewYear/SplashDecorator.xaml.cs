/*
 * Shows the New Year splash: the version text is filled in at construction, and once the control
 * loads, the image is set and a background task cycles through four messages.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Talritra;
using Talritra.Application.Model;

namespace Most.UI.Helpers.Holiday.Decorators.NewYear;

public partial class SplashDecorator : UserControl
{
    public SplashDecorator()
    {
        InitializeComponent();
        Loaded += SplashDecorator_Loaded;

        var assemblyInfo = new AssemblyInfo(Application.ResourceAssembly);
        VersionText.Text = assemblyInfo.Version;
    }

    private void SplashDecorator_Loaded(object sender, RoutedEventArgs e)
    {
        // Relative pack URI to an image resource compiled into the Most.UI assembly.
        Img.Source = new BitmapImage(new Uri("/Most.UI;component/Resources/mk_newyear_splash.png", UriKind.Relative));
        DotsPanel.Margin = new(-3, 0, 0, 0);
        
        // Runs on the thread pool and is not awaited, so loading and layout continue while the
        // messages change.
        Task.Run(UpdateMessage);
    }

    private async Task UpdateMessage()
    {
        await Task.Delay(TimeSpan.FromSeconds(1));
        // Dispatcher.Invoke is needed because this runs off the UI thread; the messages appear at
        // about 1, 3, 5 and 7 seconds after Loaded.
        Dispatcher.Invoke(() => SplashMessage.Text = Talritra.Resources.Message("Holiday.Splash.NewYear.Message.First"));
        await Task.Delay(TimeSpan.FromSeconds(2));
        Dispatcher.Invoke(() => SplashMessage.Text = Talritra.Resources.Message("Holiday.Splash.NewYear.Message.Second"));
        await Task.Delay(TimeSpan.FromSeconds(2));
        Dispatcher.Invoke(() => SplashMessage.Text = Talritra.Resources.Message("Holiday.Splash.NewYear.Message.Third"));
        await Task.Delay(TimeSpan.FromSeconds(2));
        Dispatcher.Invoke(() => SplashMessage.Text = Talritra.Resources.Message("Holiday.Splash.NewYear.Message.Fourth"));
        await Task.Delay(TimeSpan.FromSeconds(1));
    }
}
