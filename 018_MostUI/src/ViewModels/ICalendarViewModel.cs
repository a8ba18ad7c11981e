using Talritra.Application.Interfaces;
using Most.UI.Helpers;
using Most.UI.Services.Calendar;
using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Most.UI.ViewModels
{
    /// <summary>
    /// Интерфейс ViewModel для страницы календаря
    /// </summary>
    public interface ICalendarViewModel : IViewModelBase, IsAuthenticationable, IDisposable
    {
        /// <summary>
        /// Текущее состояние
        /// </summary>
        CalendarPageState CurrentState { get; }

        /// <summary>
        /// Готов ли календарь
        /// </summary>
        bool IsReady { get; }

        /// <summary>
        /// Заблокировано ли состояние предварительной проверки
        /// </summary>
        bool IsBlocked { get; }

        /// <summary>
        /// Идёт ли загрузка
        /// </summary>
        bool IsLoading { get; }

        /// <summary>
        /// Сообщение статуса
        /// </summary>
        string StatusMessage { get; set; }

        /// <summary>
        /// Команда инициализации
        /// </summary>
        ICommand InitializeCommand { get; }

        /// <summary>
        /// Команда обновления
        /// </summary>
        ICommand RefreshCommand { get; }

        /// <summary>
        /// Инициализация календаря
        /// </summary>
        Task InitializeAsync();

        /// <summary>
        /// Обновление календаря
        /// </summary>
        Task RefreshAsync();

        /// <summary>
        /// Применить масштаб календаря
        /// </summary>
        Task ApplyZoomAsync(double zoomLevel);

        /// <summary>
        /// Событие для страницы - показать RefreshOverlay
        /// </summary>
        event Action OnShowRefreshRequested;

        /// <summary>
        /// Событие для страницы - показать WebView
        /// </summary>
        event Action OnShowWebViewRequested;

        /// <summary>
        /// Событие для страницы - скрыть WebView
        /// </summary>
        event Action OnHideWebViewRequested;

        /// <summary>
        /// Событие для страницы - применить scale к WebView
        /// </summary>
        event Action OnApplyScaleRequested;

        /// <summary>
        /// Событие для страницы - показать overlay загрузки
        /// </summary>
        event Action OnShowLoadingOverlayRequested;

        /// <summary>
        /// Событие для страницы - скрыть overlay загрузки
        /// </summary>
        event Action OnHideLoadingOverlayRequested;
    }
}
