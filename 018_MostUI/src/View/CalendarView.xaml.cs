/*
 * Hosts a WebView2 browser that shows a calendar page, and switches between the browser, a loading
 * overlay and a refresh button when the view model raises its show and hide events. On load it
 * initializes CoreWebView2 with the settings service's environment. When that succeeds it
 * registers the core with the web view provider, locks down browser settings, injects a
 * shortcut-blocking script and runs the view model's initialize command. Resizes, becoming visible
 * again, F5 or Ctrl+R and a "restoreCalendar" page message all become refresh or zoom requests to
 * the view model. Dispose cancels pending work, detaches every handler and disposes the browser
 * and the view model.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Talritra;
using Microsoft.Web.WebView2.Core;
using Newtonsoft.Json.Linq;

using Most.Common.Services;
using Most.Common.Utilites;
using Most.Configuration;
using Most.Engine.Services;
using Most.UI.Services;
using Most.UI.Services.Calendar;
using Most.UI.Services.Scripts;
using Most.UI.ViewModels;

namespace Most.UI.View {
  public partial class CalendarView: UserControl, IDisposable {
    /// <summary>
    /// Unlike the other dependencies this one is not null-checked; event wiring and unwiring are
    /// skipped when it is null.
    /// </summary>
    private readonly ICalendarViewModel _viewModel;
    /// <summary>
    /// Receives the CoreWebView2 once initialization succeeds, is unregistered in Dispose, and is
    /// where ApplyCurrentScale fetches the core from.
    /// </summary>
    private readonly IWebViewProvider _webViewProvider;
    private readonly IScriptLoader _scriptLoader;
    private readonly ISettingsService _settingsService;

    /// <summary>
    /// Set at the end of Dispose; it makes a second Dispose and any later OnUnloaded do nothing.
    /// </summary>
    private bool _disposed;

    // Состояние виджета.
    private bool _isViewVisible;

    // Переменные состояния.
    private bool _coreWebView2Ready;
    /// <summary>
    /// Keeps a second NavigationCompleted from running while the first is still inside its delay.
    /// </summary>
    private bool _isNavigationProcessing;

    /// <summary>
    /// Cancelled in Dispose; show, hide and scale code check it so late callbacks stop, and its
    /// token is passed to script loading and the provider.
    /// </summary>
    private CancellationTokenSource _disposeCts;

    /// <summary>
    /// Upper bound on the refresh that runs when the control becomes visible again, before the
    /// browser is shown anyway.
    /// </summary>
    private const int RestoreIntervalSeconds = 20;

    // Переменные для управления масштабом.
    private double _lastAppliedScale = 1.0;
    /// <summary>
    /// Below these window sizes content is zoomed out, e.g. a 1200x900 window gives 1200/1600 =
    /// 0.75 by width and 1.0 by height, so zoom 0.75.
    /// </summary>
    private readonly double _minWidthForScale = 1600;
    private readonly double _minHeightForScale = 750;

    public CalendarView(
      ICalendarViewModel viewModel,
      IWebViewProvider webViewProvider,
      IScriptLoader scriptLoader,
      ISettingsService settingsService) {

      // Must run first: the webView, LoadingOverlay and RefreshButton elements used below come
      // from the XAML.
      InitializeComponent();

      _viewModel = viewModel;
      _webViewProvider = webViewProvider;
      _disposeCts = new CancellationTokenSource();
      _isViewVisible = false;
      _scriptLoader = scriptLoader ?? throw new ArgumentNullException(nameof(scriptLoader));
      _settingsService = settingsService ?? throw new ArgumentNullException(nameof(settingsService));

      // The view model drives visibility and zoom through these events; Dispose removes the same
      // six.
      if(_viewModel != null) {
        _viewModel.OnShowRefreshRequested += ShowRefresh;
        _viewModel.OnShowWebViewRequested += ShowWebView;
        _viewModel.OnHideWebViewRequested += HideWebView;
        _viewModel.OnApplyScaleRequested += ForceApplyCurrentScale;
        _viewModel.OnShowLoadingOverlayRequested += ShowLoadingOverlay;
        _viewModel.OnHideLoadingOverlayRequested += HideLoadingOverlay;
      }

      DataContext = _viewModel;

      Loaded += OnLoaded;
      Unloaded += OnUnloaded;
      IsVisibleChanged += OnIsVisibleChanged;

      // Отключение контекстного меню и правого клика WebView
      ContextMenuService.SetIsEnabled(webView, false);
      // Right clicks and context menu requests on the browser are swallowed so no menu appears.
      webView.PreviewMouseRightButtonDown += WebView_PreviewMouseRightButtonDown;
      webView.ContextMenuOpening += WebView_ContextMenuOpening;
      // Start state: browser hidden behind the overlay until the view model asks for ShowWebView.
      webView.Visibility = Visibility.Hidden;
      LoadingOverlay.Visibility = Visibility.Visible;
      PreviewKeyDown += OnPreviewKeyDown;
    }

    /// <summary>
    /// Ctrl+P, Ctrl+S and F12 are marked handled so the routed event stops here; every other key
    /// passes through.
    /// </summary>
    private void OnPreviewKeyDown(object sender, KeyEventArgs e) {
      if((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control && e.Key == Key.P) {
        e.Handled = true;
        return;
      }

      if((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control && e.Key == Key.S) {
        e.Handled = true;
        return;
      }

      if(e.Key == Key.F12) {
        e.Handled = true;
        return;
      }
    }
    private void WebView_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e) {
      e.Handled = true;
    }

    private void WebView_ContextMenuOpening(object sender, ContextMenuEventArgs e) {
      e.Handled = true;
    }

    /// <summary>
    /// Marshalled with Dispatcher.Invoke so view-model events from any thread can call it; the
    /// caller waits until the UI thread has applied it.
    /// </summary>
    private void ShowLoadingOverlay() {
      Dispatcher.Invoke(() => {
        LoadingOverlay.Visibility = Visibility.Visible;
      });
    }

    private void HideLoadingOverlay() {
      Dispatcher.Invoke(() => {
        LoadingOverlay.Visibility = Visibility.Collapsed;
      });
    }

    /// <summary>
    /// Ignored while already visible or after disposal; the -= before += keeps at most one one-shot
    /// Rendering handler attached.
    /// </summary>
    private void ShowWebView() {
      if(_isViewVisible || _disposeCts.IsCancellationRequested)
        return;

      Dispatcher.Invoke(() => {
        webView.Visibility = Visibility.Visible;
        LoadingOverlay.Visibility = Visibility.Collapsed;
        RefreshButton.Visibility = Visibility.Visible;

        _isViewVisible = true;

        CompositionTarget.Rendering -= OnCompositionTargetRendering;
        CompositionTarget.Rendering += OnCompositionTargetRendering;
      });
    }

    /// <summary>
    /// Only shows the button while the browser is still hidden.
    /// </summary>
    private void ShowRefresh() {
      if(_isViewVisible || _disposeCts.IsCancellationRequested)
        return;

      Dispatcher.Invoke(() => {
        RefreshButton.Visibility = Visibility.Visible;
      });
    }

    /// <summary>
    /// Reverses ShowWebView and clears the flag so the next ShowWebView request is honoured.
    /// </summary>
    private void HideWebView() {
      if(!_isViewVisible || _disposeCts.IsCancellationRequested)
        return;

      Dispatcher.Invoke(() => {
        webView.Visibility = Visibility.Hidden;
        LoadingOverlay.Visibility = Visibility.Visible;
        RefreshButton.Visibility = Visibility.Collapsed;

        _isViewVisible = false;
      });
    }

    /// <summary>
    /// Loaded can fire more than once, so the core is initialized only until it is ready; the
    /// completion handler is attached before awaiting so it cannot be missed.
    /// </summary>
    private async void OnLoaded(object sender, RoutedEventArgs e) {
      Window mainWindow = System.Windows.Application.Current.MainWindow;

      if(!_coreWebView2Ready) {
        webView.CoreWebView2InitializationCompleted += OnCoreWebView2InitializationCompleted;
        await webView.EnsureCoreWebView2Async(_settingsService.WebViewSettingsEnvironment);
      }

      if(mainWindow != null) {
        mainWindow.KeyDown += OnWindowKeyDown;
        mainWindow.SizeChanged += OnMainWindowSizeChanged;
      }
    }

    /// Обработка изменения размера окна для масштабирования содержимого.
    private async void OnMainWindowSizeChanged(object sender, SizeChangedEventArgs e) {
      // Does nothing before the core is ready, after disposal, or for zero-sized reports.
      if(!_coreWebView2Ready || _disposeCts.IsCancellationRequested)
        return;

      if(e.NewSize.Width <= 0 || e.NewSize.Height <= 0)
        return;

      // Example 1280x720: scaleX 0.8, scaleY 720/750 = 0.96, so the smaller, 0.8, wins.
      double scaleX = e.NewSize.Width > _minWidthForScale ? 1.0 : e.NewSize.Width / _minWidthForScale;
      double scaleY = e.NewSize.Height > _minHeightForScale ? 1.0 : e.NewSize.Height / _minHeightForScale;

      double newScale = Math.Min(scaleX, scaleY);
      // Clamped to 0.4..1.0, e.g. a 500 px wide window gives 0.3125 and becomes 0.4; rounding to
      // three decimals makes tiny resizes compare equal below.
      newScale = Math.Max(0.4, Math.Min(1.0, newScale));
      newScale = Math.Round(newScale, 3);

      if(Math.Abs(newScale - _lastAppliedScale) < 0.001)
        return;

      // Stored before the await so resize events arriving meanwhile compare against the new value.
      _lastAppliedScale = newScale;
      await _viewModel.ApplyZoomAsync(newScale);
    }

    /// <summary>
    /// Detaches browser and main-window handlers but leaves view-model subscriptions and resources
    /// for Dispose; skipped once Dispose has already detached everything.
    /// </summary>
    private void OnUnloaded(object sender, RoutedEventArgs e) {
      if(_disposed)
        return;

      if(webView.CoreWebView2 != null) {
        webView.CoreWebView2InitializationCompleted -= OnCoreWebView2InitializationCompleted;
        webView.CoreWebView2.NavigationCompleted -= OnCoreWebView2NavigationCompleted;
        webView.CoreWebView2.WebMessageReceived -= OnWebMessageReceived;
      }

      Window mainWindow = System.Windows.Application.Current.MainWindow;
      if(mainWindow != null) {
        mainWindow.KeyDown -= OnWindowKeyDown;
        mainWindow.SizeChanged -= OnMainWindowSizeChanged;
      }
    }

    /// <summary>
    /// F5 and Ctrl+R on the main window refresh the calendar instead of reaching the browser.
    /// </summary>
    private async void OnWindowKeyDown(object sender, KeyEventArgs e) {
      if(e.Key == Key.F5) {
        e.Handled = true;
        await PerformRefreshAsync();
      } else if(e.Key == Key.R && (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control) {
        e.Handled = true;
        await PerformRefreshAsync();
      }
    }

    /// <summary>
    /// Hides the browser and clears the flag so the view model's next ShowWebView is not ignored,
    /// waits 800 ms after the refresh, then re-sends the zoom even if the size has not changed.
    /// </summary>
    private async Task PerformRefreshAsync() {
      ShowLoadingOverlay();
      webView.Visibility = Visibility.Hidden;
      _isViewVisible = false;

      await _viewModel.RefreshAsync();

      await Task.Delay(800);
      ForceApplyCurrentScale();
    }

    /// <summary>
    /// Guarded against a repeat completion; on failure the flag stays false, so the next Loaded
    /// tries EnsureCoreWebView2Async again.
    /// </summary>
    private async void OnCoreWebView2InitializationCompleted(object sender, CoreWebView2InitializationCompletedEventArgs e) {
      if(_coreWebView2Ready)
        return;

      if(!e.IsSuccess) {
        Logger.Log("CalendarView: Ошибка инициализации CoreWebView2");
        return;
      }

      // Marked ready before the disposal check, so a disposed control skips all further setup but
      // is never initialized twice.
      _coreWebView2Ready = true;

      if(_disposeCts.IsCancellationRequested)
        return;


      // Registered before the initialize command runs, so the provider already holds the core when
      // initialization starts.
      _webViewProvider.RegisterWebView(webView.CoreWebView2);

      webView.CoreWebView2.Settings.AreDefaultContextMenusEnabled = false;
      webView.CoreWebView2.Settings.AreDefaultScriptDialogsEnabled = false;
      webView.CoreWebView2.Settings.IsScriptEnabled = true;
      webView.CoreWebView2.Settings.IsStatusBarEnabled = false;
      webView.CoreWebView2.Settings.IsWebMessageEnabled = true;

      // Awaited before hooking navigation and messages and before the initialize command runs.
      await DisableBrowserRefreshAsync();

      webView.CoreWebView2.NavigationCompleted += OnCoreWebView2NavigationCompleted;
      webView.CoreWebView2.WebMessageReceived += OnWebMessageReceived;

      // The command runs only when CanExecute allows it; otherwise initialization is skipped here.
      if(_viewModel.InitializeCommand.CanExecute(null))
        _viewModel.InitializeCommand.Execute(null);
    }

    /// <summary>
    /// Loads the shortcut-blocking script through the script loader and runs it in the page; any
    /// failure, including cancellation, is logged and swallowed so setup continues.
    /// </summary>
    private async Task DisableBrowserRefreshAsync() {
      try {
        string script = await _scriptLoader.LoadScriptAsync(Properties.Resources.js_DisableBrowserShortcuts, "disableBrowserShortcuts.js", _disposeCts.Token);
        await webView.CoreWebView2.ExecuteScriptAsync(script);
        Logger.Log("CalendarView: Блокировка браузерных комбинаций клавиш применена");
      } catch(Exception ex) {
        Logger.Log($"CalendarView: Ошибка блокировки комбинаций клавиш: {ex.Message}", ex);
      }
    }

    /// <summary>
    /// A "restoreCalendar" message from the page triggers the same hide-and-refresh as F5 but
    /// without re-applying zoom; non-string messages make TryGetWebMessageAsString throw, and the
    /// catch logs it.
    /// </summary>
    private async void OnWebMessageReceived(object sender, CoreWebView2WebMessageReceivedEventArgs e) {
      try {
        string message = e.TryGetWebMessageAsString();
        if(message == "restoreCalendar") {
          ShowLoadingOverlay();
          webView.Visibility = Visibility.Hidden;
          _isViewVisible = false;
          await _viewModel.RefreshAsync();
        }
      } catch(Exception ex) {
        Logger.Log($"CalendarView: Ошибка обработки сообщения: {ex.Message}", ex);
      }
    }

    /// <summary>
    /// Failed navigations return early unless the failure is a cancellation; otherwise it only
    /// waits 200 ms while holding the reentrancy flag.
    /// </summary>
    private async void OnCoreWebView2NavigationCompleted(object sender, CoreWebView2NavigationCompletedEventArgs e) {
      if(_isNavigationProcessing)
        return;

      _isNavigationProcessing = true;

      try {
        if(!e.IsSuccess && e.WebErrorStatus != CoreWebView2WebErrorStatus.OperationCanceled)
          return;

        await Task.Delay(200);
      } catch(Exception ex) {
        Logger.Log($"CalendarView: Ошибка обработки навигации: {ex.Message}", ex);
      } finally {
        _isNavigationProcessing = false;
      }
    }

    /// <summary>
    /// One-shot: removes itself on the first frame after ShowWebView, then forces the now visible
    /// browser to redraw and lay out again.
    /// </summary>
    private void OnCompositionTargetRendering(object sender, EventArgs e) {
      CompositionTarget.Rendering -= OnCompositionTargetRendering;

      Dispatcher.Invoke(() => {
        webView.InvalidateVisual();
        webView.UpdateLayout();
      });
    }

    /// Применяет масштаб на основе текущего размера окна.
    private async void ApplyCurrentScale(int retryCount = 0, bool forceApply = false) {
      // Retries are fire-and-forget recursive calls, each with retryCount one higher; counts 0 to
      // 10 give at most eleven attempts.
      if(!_coreWebView2Ready || _disposeCts.IsCancellationRequested)
        return;

      if(retryCount > 10)
        return;

      try {
        // The provider may not hold a core yet; wait 300 ms and try again.
        CoreWebView2 coreWebView2 = await _webViewProvider.GetWebViewAsync(_disposeCts.Token);
        if(coreWebView2 == null) {
          await Task.Delay(300);
          ApplyCurrentScale(retryCount + 1, forceApply);
          return;
        }

        // The page counts as ready once a .calendar-row element exists; the script result comes
        // back as JSON text, hence the quote trimming, and not ready retries after 500 ms.
        string readyState = await coreWebView2.ExecuteScriptAsync("document.querySelector('.calendar-row') !== null;");
        if(readyState?.Trim('"') != "true") {
          await Task.Delay(500);
          ApplyCurrentScale(retryCount + 1, forceApply);
          return;
        }

        Window mainWindow = System.Windows.Application.Current.MainWindow;
        if(mainWindow == null)
          return;

        // Same scale rule as OnMainWindowSizeChanged, but from the window's actual size.
        double scaleX = mainWindow.ActualWidth > _minWidthForScale ? 1.0 : mainWindow.ActualWidth / _minWidthForScale;
        double scaleY = mainWindow.ActualHeight > _minHeightForScale ? 1.0 : mainWindow.ActualHeight / _minHeightForScale;

        double currentScale = Math.Min(scaleX, scaleY);
        currentScale = Math.Max(0.4, Math.Min(1.0, currentScale));
        currentScale = Math.Round(currentScale, 3);

        // forceApply skips the equality check so zoom is re-sent after a page reload even when the
        // window size is unchanged.
        if(forceApply || Math.Abs(currentScale - _lastAppliedScale) >= 0.001) {
          _lastAppliedScale = currentScale;
          await _viewModel.ApplyZoomAsync(currentScale);
        }
      } catch {
        await Task.Delay(300);
        ApplyCurrentScale(retryCount + 1, forceApply);
      }
    }

    /// <summary>
    /// Non-forced entry: zoom is sent only when the computed scale differs from the last one.
    /// </summary>
    private void ApplyCurrentScaleWrapper() => ApplyCurrentScale(0, false);

    /// <summary>
    /// Forced entry, used by the view model's apply-scale event and after refreshes.
    /// </summary>
    private void ForceApplyCurrentScale() => ApplyCurrentScale(0, true);

    /// <summary>
    /// Acts only on a hidden-to-visible change after the core is ready: the browser is hidden, the
    /// view model refreshed, then zoom forced.
    /// </summary>
    private async void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e) {
      if((bool)e.NewValue && !(bool)e.OldValue && _coreWebView2Ready) {
        if(_viewModel != null) {
          ShowLoadingOverlay();
          webView.Visibility = Visibility.Hidden;
          _isViewVisible = false;
          try {
            using(CancellationTokenSource cts = new CancellationTokenSource(TimeSpan.FromSeconds(RestoreIntervalSeconds))) {
              // WaitAsync stops waiting after 20 seconds but does not stop the refresh itself,
              // which keeps running.
              await _viewModel.RefreshAsync().WaitAsync(cts.Token);
            }
          } catch(OperationCanceledException) {
            DebugLogger.Log("[Calendar View]: Таймаут восстановления, принудительный показ");
            // The flag was cleared above, so ShowWebView is not skipped here.
            ShowWebView();
            HideLoadingOverlay();
            ForceApplyCurrentScale();
            return;
          }
          await Task.Delay(1500);   // Ждём полной загрузки страницы
          ForceApplyCurrentScale();
        }
      }
    }

    /// <summary>
    /// Cancellation comes first so in-flight handlers and retries bail out before the browser they
    /// use is disposed.
    /// </summary>
    public void Dispose() {
      if(_disposed) {
        return;
      }

      _disposeCts?.Cancel();

      if(webView?.CoreWebView2 != null) {
        webView.CoreWebView2InitializationCompleted -= OnCoreWebView2InitializationCompleted;
        webView.CoreWebView2.NavigationCompleted -= OnCoreWebView2NavigationCompleted;
        webView.CoreWebView2.WebMessageReceived -= OnWebMessageReceived;
      }

      webView.PreviewMouseRightButtonDown -= WebView_PreviewMouseRightButtonDown;
      webView.ContextMenuOpening -= WebView_ContextMenuOpening;

      Window mainWindow = System.Windows.Application.Current.MainWindow;
      if(mainWindow != null) {
        mainWindow.KeyDown -= OnWindowKeyDown;
        mainWindow.SizeChanged -= OnMainWindowSizeChanged;
      }

      PreviewKeyDown -= OnPreviewKeyDown;

      if(_viewModel != null) {
        _viewModel.OnShowRefreshRequested -= ShowRefresh;
        _viewModel.OnShowWebViewRequested -= ShowWebView;
        _viewModel.OnHideWebViewRequested -= HideWebView;
        _viewModel.OnApplyScaleRequested -= ForceApplyCurrentScale;
        _viewModel.OnShowLoadingOverlayRequested -= ShowLoadingOverlay;
        _viewModel.OnHideLoadingOverlayRequested -= HideLoadingOverlay;
      }

      IsVisibleChanged -= OnIsVisibleChanged;

      // Unregistered before the browser is disposed, so the provider stops handing out a core that
      // is being torn down.
      _webViewProvider.UnregisterWebView();

      webView?.Dispose();
      _disposeCts?.Dispose();
      _disposed = true;
      // The view model is disposed here, after every subscription to it has been removed.
      _viewModel?.Dispose();
    }
  }
}
