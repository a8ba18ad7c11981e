/*
 * Shows a holiday splash whose version text is set at construction and whose image is loaded when
 * the control fires Loaded.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Talritra.Application.Model;

namespace Most.UI.Helpers.Holiday.Decorators.WomensDay;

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
        // Relative pack URI into the Most.UI assembly's resources.
        Img.Source = new BitmapImage(new System.Uri("/Most.UI;component/Resources/mk_womens_day_splash.png", UriKind.Relative));
    }
}
