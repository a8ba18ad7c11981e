using System;
using System.Threading;
using System.Threading.Tasks;
using Talritra;
using Microsoft.Web.WebView2.Core;

namespace Most.UI.Services.Calendar
{
    public class LazyWebViewProvider : IWebViewProvider
    {
        private bool _disposed;
        private CoreWebView2? _webView;
        /// <summary>
        /// Completes on registration, and from then on every caller gets that WebView. It is
        /// replaced by a pending one when the WebView is unregistered or its process fails, so
        /// callers wait for the next registration.
        /// </summary>
        private TaskCompletionSource<CoreWebView2> _webViewTcs;
        private readonly object _lock = new object();

        public event EventHandler? WebViewReady;

        /// <summary>
        /// Follows the stored reference: false after an unregister or a process failure until the
        /// next registration.
        /// </summary>
        public bool IsReady => _webView != null;

        public LazyWebViewProvider()
        {
            _webViewTcs = new TaskCompletionSource<CoreWebView2>();
        }

        public async Task<CoreWebView2> GetWebViewAsync(CancellationToken cancellationToken = default)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(nameof(LazyWebViewProvider));
            }

            // A cancelled token ends only this caller's wait; the shared task stays pending for the
            // WebView that registers later.
            return await _webViewTcs.Task.WaitAsync(cancellationToken);
        }

        /// <summary>
        /// Регистрирует WebView2 в провайдере.
        /// </summary>
        public void RegisterWebView(CoreWebView2 webView)
        {
            if (_disposed)
            {
                return;
            }

            lock (_lock)
            {
                // The first registration wins; later calls are ignored while a WebView is held.
                if (_webView != null)
                {
                    return;
                }

                _webView = webView;
                _webView.ProcessFailed += OnWebViewProcessFailed;
                _webViewTcs.TrySetResult(_webView);

                // Raised inside the lock, so handlers run on the registering thread while the lock
                // is held.
                WebViewReady?.Invoke(this, EventArgs.Empty);
            }
        }

        public void UnregisterWebView()
        {
            if (_disposed)
            {
                return;
            }

            lock (_lock)
            {
                if (_webView != null)
                {
                    _webView.ProcessFailed -= OnWebViewProcessFailed;
                    _webView = null;
                    _webViewTcs = new TaskCompletionSource<CoreWebView2>();
                }
            }
        }

        private void OnWebViewProcessFailed(object? sender, CoreWebView2ProcessFailedEventArgs e)
        {
            Logger.Log($"LazyWebViewProvider: Процесс WebView завершился с ошибкой: {e.Reason}");

            lock (_lock)
            {
                var tcs = _webViewTcs;

                // Инвалидируем ссылку на старый WebView.
                if (tcs.Task.IsCompleted && !tcs.Task.IsFaulted)
                {
                    // Detaches the handler, drops the reference and leaves a pending task for
                    // the next WebView.
                    _webView!.ProcessFailed -= OnWebViewProcessFailed;
                    _webView = null;
                    _webViewTcs = new TaskCompletionSource<CoreWebView2>();
                }
            }
        }

        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }

            // Must run before the flag is set, because UnregisterWebView returns early once
            // disposed.
            UnregisterWebView();
            _disposed = true;
            GC.SuppressFinalize(this);
        }
    }
}
