/*
 * Checks that DetermineCloseAction minimizes to the tray when both the tray icon is enabled and
 * the close button was clicked, and returns Exit in the two cases where one of those flags is
 * false.
 */
using Most.Common.Services.WindowCloseStrategy;
using Xunit;

namespace Most.Common.Tests
{
    public class WindowCloseStrategyTests
    {
        [Theory]
        [InlineData(true, true, WindowCloseActionResult.MinimizeToTray)]
        [InlineData(true, false, WindowCloseActionResult.Exit)]
        [InlineData(false, true, WindowCloseActionResult.Exit)]
        public void CloseButton_HidesToTrayOnlyWithTrayIcon(bool trayIconEnabled, bool closeButtonClicked, WindowCloseActionResult expected)
        {
            Assert.Equal(expected, new WindowCloseStrategy().DetermineCloseAction(trayIconEnabled: trayIconEnabled, closeButtonClicked: closeButtonClicked));
        }
    }
}
