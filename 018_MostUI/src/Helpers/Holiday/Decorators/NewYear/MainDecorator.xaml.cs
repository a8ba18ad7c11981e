/*
 * Hosts the New Year decoration and, on every render-size change, invalidates the snow panel so
 * its drawing follows the new size.
 */
using System.Windows;
using System.Windows.Controls;

namespace Most.UI.Helpers.Holiday.Decorators.NewYear;

public partial class MainDecorator : UserControl
{
    public MainDecorator()
    {
        InitializeComponent();
    }

    protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
    {
        base.OnRenderSizeChanged(sizeInfo);

        if (SnowHostPanel != null)
            SnowHostPanel.InvalidateVisual();
    }
}
