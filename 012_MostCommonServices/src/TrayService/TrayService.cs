/*
 * Builds the tray icon and its context menu once, and turns menu choices and left clicks on the
 * icon into events that other code handles. It also shows balloon notifications. Initialize must
 * run first: ShowNotification, SetAutoUpdateState and the report methods check the fields it fills
 * and skip their tray work while those are null. The shared _notificationShownUntil time lets a
 * notification sent with rewrite off give way to one still on screen. Dispose hides and releases
 * the icon and menu, after which ShowNotification returns at once.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Resources = Most.Common.Properties.Resources;
using Most.UI.Services.TrayMenu;
using Talritra;

namespace Most.Common.Services.TrayService
{
	/// <summary>
	/// Tray icon of the main window with its menu (show/hide, mod auto-update, update check,
	/// report, exit) and balloon notifications. Menu choices are passed on as events; the main
	/// window's view model acts on them.
	/// </summary>
	public class TrayService : ITrayService
	{
		/// <summary>
		/// Used as the icon's tooltip and as the title of every notification this class raises
		/// itself.
		/// </summary>
		private const string Title = "МОСТ";

		/// <summary>
		/// Null until Initialize builds it, so it doubles as the already-built check. Dispose sets
		/// it back to null.
		/// </summary>
		private NotifyIcon _notifyIcon;
		private AdvancedContextMenuStrip _menu;
		private StableToggleMenuItem _autoUpdateItem;
		private AdvancedToolStripMenuItem _createReportItem;
		private TrayMenuTexts _texts;
		private System.Windows.Window _mainWindow;
		private bool _minimizeToTray;
		/// <summary>
		/// UTC time until which the last balloon counts as visible. MinValue means none has been
		/// shown yet, so the first notification with rewrite off is always shown.
		/// </summary>
		private DateTime _notificationShownUntil = DateTime.MinValue;
		/// <summary>
		/// Set at the start of Dispose, so a second Dispose and any later notification return
		/// early.
		/// </summary>
		private bool _disposed;

		public event EventHandler ExitRequested;
		public event EventHandler ToggleWindowRequested;
		public event EventHandler CheckUpdatesRequested;
		public event EventHandler CreateReportRequested;
		public event EventHandler RefreshInfoMenuRequested;
		public event EventHandler<bool> AutoUpdateToggled;

		/// <summary>
		/// A second call only rebinds the window; the icon and menu are built once.
		/// </summary>
		public void Initialize(System.Windows.Window mainWindow)
		{
			_mainWindow = mainWindow;
			if (_notifyIcon != null)
			{
				return;
			}

			_texts = new TrayMenuTexts();
			_menu = new AdvancedContextMenuStrip();
			_menu.ApplySystemTheme();

			// Each handler raises its event with this service as sender. With no subscriber, the
			// click does nothing.
			var toggleWindowItem = _menu.AddMenuItem(_texts.ToggleWindowState, null, (s, e) => ToggleWindowRequested?.Invoke(this, EventArgs.Empty), _texts.ToggleWindowStateTip);
			_menu.SetThemeAwareIcon(toggleWindowItem, Resources.toggle_window_state_light, Resources.toggle_window_state_dark);

			_autoUpdateItem = new StableToggleMenuItem(_menu, _texts.ModsAutoupdate,
				Resources.refresh_auto_enabled_light, Resources.refresh_auto_disabled_light,
				Resources.refresh_auto_enabled_dark, Resources.refresh_auto_disabled_dark,
				OnAutoUpdateClicked, false, _texts.ModsAutoupdateTip);

			var checkUpdatesItem = _menu.AddMenuItem(_texts.CheckUpdatesManually, null, (s, e) => CheckUpdatesRequested?.Invoke(this, EventArgs.Empty), _texts.CheckUpdatesManuallyTip);
			_menu.SetThemeAwareIcon(checkUpdatesItem, Resources.refresh_light, Resources.refresh_dark);

			_createReportItem = _menu.AddMenuItem(_texts.CreateReport, null, (s, e) => CreateReportRequested?.Invoke(this, EventArgs.Empty), _texts.CreateReportTip);
			_menu.SetThemeAwareIcon(_createReportItem, Resources.collect_logs_light, Resources.collect_logs_dark);

			_menu.Items.Add(new ToolStripSeparator());

			var exitItem = _menu.AddMenuItem(_texts.AppExit, null, (s, e) => ExitRequested?.Invoke(this, EventArgs.Empty), _texts.AppExitTip);
			_menu.SetThemeAwareIcon(exitItem, Resources.shutdown_light, Resources.shutdown_dark);

			_menu.AutoSizeWidth();

			// The HICON is taken while the bitmap is alive; the bitmap itself is released when the
			// block ends.
			using (var iconBitmap = new Bitmap(Resources.tanki_tray_icon))
			{
				_notifyIcon = new NotifyIcon
				{
					Icon = Icon.FromHandle(iconBitmap.GetHicon()),
					Text = Title,
					ContextMenuStrip = _menu,
					Visible = true
				};
			}

			// The menu follows the system theme each time it opens.
			_menu.Opening += (s, e) =>
			{
				// The theme is remembered before it is reapplied, so icons are swapped only when
				// the system theme changed since the menu last opened.
				var theme = _menu.CurrentTheme;
				_menu.ApplySystemTheme();
				if (theme != _menu.CurrentTheme)
				{
					_menu.UpdateAllIconsForTheme(_menu.CurrentTheme);
				}
			};
			// Only a left click toggles the window; a right click is left to the NotifyIcon, which
			// shows its ContextMenuStrip.
			_notifyIcon.MouseClick += (s, e) =>
			{
				if (e.Button == MouseButtons.Left)
				{
					ToggleWindowRequested?.Invoke(this, EventArgs.Empty);
				}
			};
		}

		private void OnAutoUpdateClicked(object sender, EventArgs e)
		{
			// Forwards the item's state as it stands after the click, then confirms it, e.g. true
			// gives "NotificationModsAutoupdate: NotificationTurnedOn" in the menu texts.
			var isEnabled = _autoUpdateItem.IsChecked;
			AutoUpdateToggled?.Invoke(this, isEnabled);
			ShowNotification(Title, $"{_texts.NotificationModsAutoupdate}: {(isEnabled ? _texts.NotificationTurnedOn : _texts.NotificationTurnedOff)}");
		}

		/// <summary>
		/// Shows the saved setting without raising AutoUpdateToggled.
		/// </summary>
		public void SetAutoUpdateState(bool isEnabled)
		{
			// Before Initialize the item does not exist, so the value is dropped, not remembered
			// for later.
			if (_autoUpdateItem != null)
			{
				_autoUpdateItem.IsChecked = isEnabled;
			}
		}

		public void UpdateTrayBehavior(bool minimizeToTray)
		{
			_minimizeToTray = minimizeToTray;
			Logger.Log($"[Tray] Сворачивание в трей {(minimizeToTray ? "включено" : "выключено")}");
		}

		/// <summary>
		/// With rewrite off, a notification still on screen is left in place and the new one is
		/// dropped.
		/// </summary>
		public void ShowNotification(string title, string message, ToolTipIcon icon = ToolTipIcon.Info, bool rewrite = true, int showForTime = 2000)
		{
			if (_notifyIcon == null || _disposed)
			{
				return;
			}
			// Example: a balloon shown at time t with showForTime 2000 sets the limit to t+2 s. A
			// rewrite-off call at t+1 s returns here; one at t+3 s is shown.
			if (!rewrite && DateTime.UtcNow < _notificationShownUntil)
			{
				return;
			}

			try
			{
				// The limit is recorded before the call; a failure of ShowBalloonTip is only
				// logged, not rethrown.
				_notificationShownUntil = DateTime.UtcNow.AddMilliseconds(showForTime);
				_notifyIcon.ShowBalloonTip(showForTime, title, message, icon);
			}
			catch (Exception ex)
			{
				Logger.Log("[Tray] Ошибка при показе уведомления", ex);
			}
		}

		public void NotifyReportGenerationStarted()
		{
			// A disabled item cannot be clicked, so no second report can be requested until
			// NotifyReportGenerationCompleted enables it again.
			if (_createReportItem != null)
			{
				_createReportItem.Enabled = false;
			}
			ShowNotification(Title, "Создание отчета...");
		}

		public void NotifyReportGenerationCompleted(bool success, bool isCanselled = false)
		{
			if (_createReportItem != null)
			{
				_createReportItem.Enabled = true;
			}

			// Cancellation is checked first, so it wins over the success flag.
			if (isCanselled)
			{
				ShowNotification(Title, "Создание отчета отменено", ToolTipIcon.Warning);
			}
			else if (success)
			{
				ShowNotification(Title, "Отчет успешно создан");
			}
			else
			{
				ShowNotification(Title, "Не удалось создать отчет", ToolTipIcon.Error);
			}
		}

		public void RefreshInfoMenu()
		{
			RefreshInfoMenuRequested?.Invoke(this, EventArgs.Empty);
		}

		public void Dispose()
		{
			if (_disposed)
			{
				return;
			}
			_disposed = true;

			// The icon is hidden before it is disposed, and dropped so no later call uses it.
			if (_notifyIcon != null)
			{
				_notifyIcon.Visible = false;
				_notifyIcon.Dispose();
				_notifyIcon = null;
			}
			// The menu goes after the icon that holds it as its ContextMenuStrip.
			_menu?.Dispose();
			_menu = null;
		}
	}
}
