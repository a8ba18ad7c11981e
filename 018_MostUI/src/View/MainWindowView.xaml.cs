/*
 * The code-behind for the main window ties together a view model, a tray icon and holiday
 * decorations. The constructor creates the view model around this window and its injected
 * services, sets it as the DataContext, initialises the tray and subscribes to StateChanged.
 * OnLoaded then corrects an off-screen placement, applies window chrome for the current state and
 * decorates the window. Minimising, closing and the close command each check
 * MinimizeToTrayInsteadClosing, which hides the taskbar button in place of exiting. Context swaps
 * the single child of ViewHolder, and the decorator members let a decoration service draw into the
 * Decorator panel.
 */
using System;
using System.Windows;
using System.Windows.Input;

using Talritra;
using Talritra.Application.Model;
using Talritra.Interfaces;

using Most.Common.Services.AutoupdateServise;
using Most.Common.Services.NavigationService;
using Most.Common.Services.ReportServices;
using Most.Common.Services.TrayService;

using Most.Engine.Services;

using Most.NewYearAnimation.Services;
using Most.VictoryDayAnimation.Services;
using Most.UI.Handlers.Modifications;
using Most.UI.Helpers.Holiday;
using Most.UI.View.Application;
using Most.UI.ViewModel;
using Most.WomensDayAnimation.Services;

using IAnimationService = Most.VictoryDayAnimation.Services.IAnimationService;
using IWomensAnimationService = Most.WomensDayAnimation.Services.IAnimationService;

namespace Most.UI.View
{
	public partial class MainWindowView : IHasDecoratorPanel
	{
		private readonly ITrayService _trayService;
		private readonly ISettingsService _settingsService;
		private readonly IReportRunnerService _reportRunnerService;
		private readonly StateProcessor _stateInstall;
		/// <summary>
		/// This is resolved from the service locator on each read rather than injected, so every
		/// use looks it up again.
		/// </summary>
		private IDecorationService _decorationService => ServiceLocator.GetService<IDecorationService>();

		public MainWindowView(
			ISettingsService settingsService,
			StateProcessor stateInstall,
			ITrayService trayService,
			IReportRunnerService reportRunnerService,
			ApplicationView applicationView,
			IModAutoUpdateService modAutoUpdateService,
			INavigationService navigationService,
			MainWindowOptions options)
		{
			InitializeComponent();

			_settingsService = settingsService;
			_stateInstall = stateInstall;
			_trayService = trayService;
			_reportRunnerService = reportRunnerService;
			// The view model gets the window itself, and this is the only place the get-only
			// MainViewModel is assigned.
			MainViewModel = new MainWindowViewModel(this, _trayService, _settingsService, _stateInstall, modAutoUpdateService, navigationService, _reportRunnerService);
			MainViewModel.WindowOptions = options;
			DataContext = MainViewModel;

			// This runs after WindowOptions is set on the line above, so the options are available
			// when it loads.
			MainViewModel.LoadOptions();

			ApplicationView = applicationView;

			_trayService.Initialize(this);
			// Clearing this makes a later title-bar close go through the minimise-to-tray check in
			// OnClosing instead of counting as a tray exit.
			MainViewModel.IsExitCalledFromTray = false;
			GetSettingsFromStorage();

			StateChanged += OnWindowStateChanged;
			// The snow animation gets its starting visibility here, and a service that is not
			// registered is skipped by the null-conditional call.
			ServiceLocator.GetService<ISnowAnimationService>()
				?.SetWindowVisibility(WindowState != WindowState.Minimized);
		}

		private void GetSettingsFromStorage()
		{
			try
			{
				// If reading the settings throws, the tray shows auto-update as off and the error
				// is logged, so construction still goes ahead.
				_trayService.SetAutoUpdateState(_settingsService.CurrentSettings.AutoUpdateMods);
			}
			catch (Exception exception)
			{
				_trayService.SetAutoUpdateState(false);
				Logger.Log($"Ошибка чтения настроек автообновления: {exception.Message}");
			}
		}

		public UIElement Context
		{
			// This returns null while no view is shown.
			get => ViewHolder.Children.Count > 0 ? ViewHolder.Children[0] : null;
			set
			{
				ViewHolder.Children.Clear();
				if (value != null)
					ViewHolder.Children.Add(value);

				// WPF is asked to re-query CanExecute, because the new view may change which
				// commands apply.
				CommandManager.InvalidateRequerySuggested();
			}
		}

		public MainWindowViewModel MainViewModel { get; }
		public ApplicationView ApplicationView { get; private set; }

		private void OnWindowStateChanged(object sender, EventArgs e)
		{
			if (WindowState == WindowState.Minimized)
			{
				if (_settingsService.CurrentSettings.MinimizeToTrayInsteadClosing)
				{
					ShowInTaskbar = false;
					_trayService.ShowNotification("МОСТ", Talritra.Resources.Message("Talritra.Tray.Notification.AppIsWorkingInBackground"), System.Windows.Forms.ToolTipIcon.Info, true, 1000);
				}
			}
			else
			{
				// Every state other than minimised brings back the taskbar button.
				ShowInTaskbar = true;
			}

			if (HolidayHelper.IsHolidayNow)
			{
				// Decorates only a bare panel that the toggle allows, so restoring the window neither
				// stacks a second decorator nor overrides the toggle.
				if (MainViewModel.IsHolidayAnimationEnabled && Decorator.Children.Count == 0)
					_decorationService.Decorate(this);

				// Each of the three animation services is told whether the window is visible, and
				// any that is not registered is skipped.
				ServiceLocator.GetService<ISnowAnimationService>()?.SetWindowVisibility(WindowState != WindowState.Minimized);
				ServiceLocator.GetService<IAnimationService>()?.SetWindowVisibility(WindowState != WindowState.Minimized);
				ServiceLocator.GetService<IWomensAnimationService>()?.SetWindowVisibility(WindowState != WindowState.Minimized);
			}
		}

		private void OnLoaded(object sender, RoutedEventArgs e)
		{
			// SizeChanged is subscribed only after load, so size changes before load do not touch
			// small-screen mode.
			SizeChanged += OnSizeChanged;
			CommandManager.InvalidateRequerySuggested();
			CheckScreenBounds();
			SetState(WindowState);
			ShowInTaskbar = true;
			Activate();
			_decorationService?.Decorate(this);
		}

		private void CheckScreenBounds()
		{
			var screen = Helpers.WindowScreenHelper.GetActualScreen(this);
			var scale = Helpers.WindowScreenHelper.GetDpiScale(this);
			var screenRect = Helpers.WindowScreenHelper.ConvertToRect(screen.WorkingArea);
			// The rectangle is compared in device pixels, so WPF units are multiplied by the DPI
			// scale. For example, Left 100 at scale 1.5 becomes 150. A minimised or maximised
			// window is tested using its RestoreBounds.
			var normalState = WindowState == WindowState.Normal
				? Helpers.WindowScreenHelper.IsWindowRectCompletelyWithinScreenBounds(Left * scale.DpiScaleX, Top * scale.DpiScaleY, ActualWidth * scale.DpiScaleX, ActualHeight * scale.DpiScaleY, screenRect)
				: Helpers.WindowScreenHelper.IsWindowRectCompletelyWithinScreenBounds(RestoreBounds.Left * scale.DpiScaleX, RestoreBounds.Top * scale.DpiScaleY, RestoreBounds.Width * scale.DpiScaleX, RestoreBounds.Height * scale.DpiScaleY, screenRect);
			if (normalState)
				return;

			// A window that is not fully on screen switches to small-screen mode, has its size
			// reset and is centred in the working area.
			MainViewModel.IsSmallScreenMode = true;
			MainViewModel.ResetSize();
			Helpers.WindowScreenHelper.CenterWindowOnScreen(this, screenRect, scale);
		}

		private void OnSizeChanged(object sender, SizeChangedEventArgs e)
		{
			if (!e.HeightChanged)
				return;

			// For example, a height of 768 turns the mode on and 800 turns it off.
			MainViewModel.IsSmallScreenMode = Height < 800;
		}

		private void OnClosing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// A close before load returns early, so the window closes without calling CloseWindow.
			if (!IsLoaded)
				return;

			// The close is cancelled and the window minimised instead. Minimising also raises
			// StateChanged, which shows the tray notification.
			if (!MainViewModel.IsExitCalledFromTray && _settingsService.CurrentSettings.MinimizeToTrayInsteadClosing)
			{
				e.Cancel = true;
				WindowState = WindowState.Minimized;
				ShowInTaskbar = false;
			}
			else
			{
				MainViewModel.CloseWindow(this);
			}
		}

		/// <summary>
		/// This ignores IsExitCalledFromTray, and Close() passes through OnClosing.
		/// </summary>
		public void HandleCloseCommand()
		{
			if (_settingsService.CurrentSettings.MinimizeToTrayInsteadClosing)
			{
				WindowState = WindowState.Minimized;
				ShowInTaskbar = false;
			}
			else
			{
				Close();
			}
		}

		private void SetState(WindowState windowState)
		{
			if (windowState == WindowState.Maximized)
			{
				// When maximised, the window gets a single border, a 7-unit border thickness and a
				// height cap from the primary screen. Otherwise it is borderless, resizable and
				// uncapped.
				WindowStyle = WindowStyle.SingleBorderWindow;
				ResizeMode = ResizeMode.NoResize;
				BorderThickness = new Thickness(7);
				MaxHeight = System.Windows.SystemParameters.MaximizedPrimaryScreenHeight;
			}
			else
			{
				WindowStyle = WindowStyle.None;
				BorderThickness = new Thickness(0);
				ResizeMode = ResizeMode.CanResize;
				MaxHeight = double.PositiveInfinity;
			}
		}

		#region IHasDecoratorPanel

		public DecorationType DecorationType => DecorationType.MainWindow;

		public System.Windows.Controls.Panel DecoratorPanel => Decorator;

		System.Windows.Threading.Dispatcher IHasDecoratorPanel.Dispatcher => Dispatcher;

		/// <summary>
		/// This implementation does nothing.
		/// </summary>
		public void HideDefaultSplash()
		{
		}

		#endregion
	}
}
