using System.Windows;
using System.Windows.Controls;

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
    }

    protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
    {
        // Keep the base call first so the SizeChanged event still fires.
        base.OnRenderSizeChanged(sizeInfo);

        // Перерисовываем снег при изменении размера
        SnowHostPanel?.InvalidateVisual();
    }
}
