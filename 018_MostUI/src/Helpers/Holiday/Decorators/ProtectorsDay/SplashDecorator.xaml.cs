/*
 * Shows a holiday splash: the version text is set at construction, the image and margins are
 * applied once the control loads, and a bullet-hole resource is exposed for binding.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Talritra.Application.Model;

namespace Most.UI.Helpers.Holiday.Decorators.ProtectorsDay;

public partial class SplashDecorator : UserControl
{
    public SplashDecorator()
    {
        InitializeComponent();
        Loaded += SplashDecorator_Loaded;
        var assemblyInfo = new AssemblyInfo(System.Windows.Application.ResourceAssembly);
        VersionText.Text = assemblyInfo.Version;
    }

    private void SplashDecorator_Loaded(object sender, RoutedEventArgs e)
    {
        Img.Source = new BitmapImage(new Uri("/Most.UI;component/Resources/mk_protectors_day_splash.png", UriKind.Relative));
        VersionText.Margin = new(10, 15, 20, 15);
        DotsPanel.Margin = new(0, 10, 0, 10);
    }

    /// <summary>
    /// Looked up on every read; TryFindResource returns null instead of throwing when the key is
    /// absent.
    /// </summary>
    public object BulletHoleImage { get=> Application.Current.TryFindResource("Korabli.BulletHoleImage"); }
}
