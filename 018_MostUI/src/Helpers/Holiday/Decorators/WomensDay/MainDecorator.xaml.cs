using System.Windows;
using System.Windows.Controls;

namespace Most.UI.Helpers.Holiday.Decorators.WomensDay;

public partial class MainDecorator : UserControl
{
    /// <summary>
    /// This code-behind holds no animation state: it hands its host panel to the view model's
    /// commands.
    /// </summary>
    public MainDecorator()
    {
        InitializeComponent();

        new DecoratorAnimationStarter(this, () => ViewModel?.AnimationStartCommand.Execute(AnimationHostPanel));
    }

    private MainDecoratorViewModel ViewModel => DataContext as MainDecoratorViewModel;

    private void OnAnimationHostPanelSizeChanged(object sender, SizeChangedEventArgs e)
    {
        ViewModel?.OnAnimationSizeChangedCommand.Execute(AnimationHostPanel);
    }
}
