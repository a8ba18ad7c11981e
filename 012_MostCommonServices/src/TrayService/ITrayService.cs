/*
 * Contract for a system tray icon tied to a WPF main window. It shows Windows Forms balloon
 * notifications, reflects the auto-update and minimize-to-tray settings, and reports the start and
 * end of report generation. It also raises events for menu actions such as exit, toggling the
 * window, checking for updates and creating a report.
 */
using System;
using System.Windows;
using System.Windows.Forms;

namespace Most.Common.Services.TrayService
{
	public interface ITrayService : IDisposable
	{
		void Initialize(System.Windows.Window mainWindow);
		void SetAutoUpdateState(bool isEnabled);
		void UpdateTrayBehavior(bool minimizeToTray);
		void ShowNotification(string title, string message, ToolTipIcon icon = ToolTipIcon.Info, bool rewrite = true, int showForTime = 2000);
		void NotifyReportGenerationStarted();
		void NotifyReportGenerationCompleted(bool success, bool isCanselled = false);
		void RefreshInfoMenu();

		event EventHandler ExitRequested;
		event EventHandler ToggleWindowRequested;
		event EventHandler CheckUpdatesRequested;
		event EventHandler CreateReportRequested;
		event EventHandler RefreshInfoMenuRequested;
		event EventHandler<bool> AutoUpdateToggled;
	}
}
