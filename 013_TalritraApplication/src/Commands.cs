/*
 * Exposes one shared instance of each window, language, dialog and upgrade command, created when
 * the class is first used, so every binding to a member reaches the same object.
 */
using System.Windows.Input;
using Talritra.Application.Command;

namespace Talritra.Application
{
  public static class Commands
  {
    public static ICommand MinimizeWindowCommand { get; } = new MinimizeWindowCommand();
    /// <summary>
    /// A RoutedCommand field rather than an ICommand property, so callers get the routed type
    /// wherever WPF expects one.
    /// </summary>
    public static readonly RoutedCommand CloseWindowCommand = new CloseWindowCommand();
    public static ICommand MaximizeOrRestoreWindowCommand { get; } = new MaximizeWindowCommand();
    public static ICommand ChangeLanguageCommand { get; } = new ChangeLanguageCommand();

    public static ICommand OK { get; } = new OKCommand();
    public static ICommand Cancel { get; } = new CancelCommand();
    public static ICommand TryAgain { get; } = new TryAgainCommand();
    public static ICommand Upgrade { get; } = new UpgradeCommand();
    public static ICommand DownloadUpgrade { get; } = new DownloadUpgradeCommand();
  }
}
