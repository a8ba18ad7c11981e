/*
 * Hosts a WebView2 browser for third-party sign-in. When the view loads, it finds the WebView2
 * control in the visual tree, starts it with the app's environment settings, turns off most
 * browser features and navigates to Url. After each successful navigation it does one of two
 * things: if the page is on the portal host but outside /signin/, it navigates back to Url;
 * otherwise it runs a loaded script that hides parts of the login page. Close can ask the dialog
 * to close and always disposes the browser. Script steps that run after that find the control gone
 * and do nothing.
 */
using Talritra.Helpers;
using Microsoft.Web.WebView2.Core;
using Most.Common.Utilities;
using Most.Engine.Services;
using Most.UI.Helpers.Infrastructure;
using Most.UI.Interfaces;
using Most.UI.ViewModel.Base;
using Most.UI.Services.Scripts;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Most.UI.ViewModel.Authorization
{
    public class ExternalAuthViewModel : ClosableDialogContentViewModel, IExternalAuthViewModel
    {
        /// <summary>
        /// Assigned only after the control is found in OnViewLoaded and cleared by CleanWebBrowser.
        /// HideLoginPageElementsAsync checks it to see whether the browser still exists.
        /// </summary>
        private Microsoft.Web.WebView2.Wpf.WebView2CompositionControl webView;
        private bool isLoading;
        private Uri _url;

        private string _actualBrowserUrl;
        public bool IsUrlVisible => false;

        /// <summary>
        /// Both services are looked up in the service locator on every access; they are not cached.
        /// </summary>
        private IScriptLoader _scriptLoader => Talritra.ServiceLocator.GetService<IScriptLoader>();
        private ISettingsService _settingsService => Talritra.ServiceLocator.GetService<ISettingsService>();

        public override string Title => Talritra.Resources.Message("Most.Authentication.External.Dialog.Title");

        public ICommand WebViewInitializedCommand { get; }

        public bool IsLoading
        {
            get => isLoading;
            set => SetAndNotify(ref isLoading, value);
        }

        public Uri Url
        {
            get => _url;
            set => SetAndNotify(ref _url, value);
        }

        public void Close(bool needToCloseDialog)
        {
            if ( needToCloseDialog )
            {
                // The close request comes first, then the browser is disposed; with false, only
                // the browser is disposed.
                this.OnRequestClose(System.Windows.MessageBoxResult.Cancel);
            }
            CleanWebBrowser();
        }

        public string ActualBrowserUrl
        {
            get => _actualBrowserUrl;
            set => SetAndNotify(ref _actualBrowserUrl, value);
        }

        protected override async void OnViewLoaded()
        {
            base.OnViewLoaded();

            // This local shadows the field, which is assigned only inside the try. If no control
            // is found, nothing is set up and IsLoading stays false.
            var webView = Talritra.Helpers.AppVisualTreeHelper.FindVisualChild<Microsoft.Web.WebView2.Wpf.WebView2CompositionControl>((System.Windows.DependencyObject)View);
            if ( webView == null )
            {
                return;
            }

            try
            {
                this.webView = webView;

                // CoreWebView2 is null until this await finishes, so none of the settings below
                // can be applied before it.
                await this.webView.EnsureCoreWebView2Async(_settingsService.WebViewSettingsEnvironment);

                this.webView.CoreWebView2.Settings.AreDevToolsEnabled = false;
                this.webView.CoreWebView2.Settings.AreBrowserAcceleratorKeysEnabled = false;
                this.webView.CoreWebView2.Settings.IsSwipeNavigationEnabled = false;
                this.webView.CoreWebView2.Settings.AreDefaultContextMenusEnabled = false;
                this.webView.CoreWebView2.Settings.IsZoomControlEnabled = false;
                // Only autofill and scripting are on; dev tools, accelerator keys, swipe, context
                // menus, zoom and the status bar are off.
                this.webView.CoreWebView2.Settings.IsGeneralAutofillEnabled = true;
                this.webView.CoreWebView2.Settings.IsStatusBarEnabled = false;
                this.webView.CoreWebView2.Settings.IsScriptEnabled = true;

                // The handler is attached before Source is set, so the first navigation is
                // observed.
                this.webView.NavigationCompleted += OnNavigationCompleted;

                this.webView.Source = Url;
                IsLoading = true;

                Talritra.Logger.Log("[ExternalAuthView] WebView для ExternalAuthView успешно инициализирован и настроен");
            }
            catch ( Exception e )
            {
                Talritra.Logger.Log($"[ExternalAuthView] Ошибка во время инициализации webView", e);
                // Any failure during setup is logged, the dialog is asked to close with Cancel,
                // and the control is disposed.
                this.Close(true);
            }
        }

        private async void OnNavigationCompleted(object sender, CoreWebView2NavigationCompletedEventArgs e)
        {
            try
            {
                // A failed navigation only clears IsLoading in the finally block; it is neither
                // retried nor closed here.
                if ( e.IsSuccess )
                {
                    ActualBrowserUrl = webView.Source.ToString();
                    Talritra.Logger.Log($"[ExternalAuthView] Успешная навигация на {ActualBrowserUrl}");

                    // Костыль, который временно решает проблему с открытием вместо страницы авторизации, страницу аккаунта игрока
                    // Проблема возникает при повторной попытке авторизации, если превышен лимит
                    // После этого переодически появляется страница https://talritra.ru/personal/?utm_source=mt-portal&utm_medium=global-nav
                    // Проблема в том, что происходит редирект на эту страницу внутри Microsoft Webview2
                    if ( ActualBrowserUrl.Contains("//talritra.ru") && (ActualBrowserUrl.Contains("/signin/") == false) )
                    {
                        Talritra.Logger.Log($"[ExternalAuthView] Повторная навигация на {Url}");
                        webView.Source = Url;
                        // Returning here skips the hiding script until a later navigation passes
                        // the check. The finally block still clears IsLoading even though the new
                        // navigation has just started.
                        return;
                    }

                    await HideLoginPageElementsAsync();
                }
            }
            catch ( Exception ex )
            {
                Talritra.Logger.Log($"[ExternalAuthView] Ошибка во время обработки завершения навигации", ex);
            }
            finally
            {
                IsLoading = false;
            }
        }

        private void CleanWebBrowser()
        {
            if ( webView == null )
            {
                return;
            }

            // The handler is removed before disposal; a second call does nothing because the field
            // is then null.
            webView.NavigationCompleted -= OnNavigationCompleted;
            webView.Dispose();
            webView = null;
        }

        private async Task HideLoginPageElementsAsync(CancellationToken cancellationToken = default)
        {
            // Runs on the UI thread. webView is checked again after the script is loaded, because
            // Close may have disposed the browser during that await.
            await ExecuteInUiHelper.ExecuteInUiThreadAsync(async () =>
            {
                if ( webView == null )
                {
                    return;
                }

                var script = await _scriptLoader.LoadScriptAsync(
                    Properties.Resources.js_HideLoginPageElements, "hideLoginPageElements.js", cancellationToken);

                Talritra.Logger.DebugLog("[Auth][External]: Загружен скрипт hideLoginPageElements.js");

                if ( webView == null )
                {
                    return;
                }

                await webView?.ExecuteScriptAsync(script);
            });
        }
    }
}
