using System.Windows;
using System.Windows.Controls;
using Most.UI.Helpers.Holiday.Decorators.NewYear;

namespace Most.UI.Helpers.Holiday.Decorators.Christmas;

/// <summary>
/// Логика взаимодействия для MainDecorator.xaml
/// </summary>
public partial class MainDecorator : UserControl
{
    public MainDecorator()
    {
        // Assigns SnowHostPanel and GarlandHostPanel from the XAML names.
        InitializeComponent();

        // The New Year decorator: snow and garland start in their panels once it is shown.
        new DecoratorAnimationStarter(this, StartAnimations);
    }

    private MainDecoratorViewModel ViewModel => DataContext as MainDecoratorViewModel;

    private void StartAnimations()
    {
        ViewModel?.SnowStartCommand.Execute(SnowHostPanel);
        ViewModel?.GarlandStartCommand.Execute(GarlandHostPanel);
    }

    private void OnSnowHostPanelSizeChanged(object sender, SizeChangedEventArgs e)
    {
        ViewModel?.OnSnowSizeChangedCommand.Execute(SnowHostPanel);
    }

    private void OnGarlandHostPanelSizeChanged(object sender, SizeChangedEventArgs e)
    {
        ViewModel?.OnGarlandSizeChangedCommand.Execute(GarlandHostPanel);
    }

    protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
    {
        // Keep the base call first so the SizeChanged event still fires.
        base.OnRenderSizeChanged(sizeInfo);

        // Перерисовываем снег при изменении размера
        SnowHostPanel?.InvalidateVisual();
    }
}
