using System.Threading;
using System.Threading.Tasks;
using Microsoft.Web.WebView2.Core;
using System;

namespace Most.UI.Services.Calendar
{
    /// <summary>
    /// Провайдер WebView2 для календаря
    /// </summary>
    public interface IWebViewProvider
    {
        /// <summary>
        /// Получение готового WebView
        /// </summary>
        Task<CoreWebView2> GetWebViewAsync(CancellationToken cancellationToken = default);

        /// <summary>
        /// Регистрация WebView в провайдере
        /// </summary>
        void RegisterWebView(CoreWebView2 webView);

        /// <summary>
        /// Отмена регистрации WebView
        /// </summary>
        void UnregisterWebView();

        /// <summary>
        /// Флаг готовности WebView к работе
        /// </summary>
        bool IsReady { get; }

        /// <summary>
        /// Событие готовности WebView
        /// </summary>
        event EventHandler WebViewReady;
    }
}
