using System.Threading;
using System.Threading.Tasks;

namespace Most.UI.Services.Calendar
{
    /// <summary>
    /// Сервис для работы со страницей календаря
    /// </summary>
    public interface ICalendarPageService
    {
        /// <summary>
        /// Проверка состояния страницы
        /// </summary>
        Task<string> CheckPageStateAsync(CancellationToken cancellationToken = default);

        /// <summary>
        /// Нажатие кнопки "Войти" на плашке
        /// </summary>
        Task<bool> ClickLoginButtonAsync(CancellationToken cancellationToken = default);

        /// <summary>
        /// Скрытие лишних элементов
        /// </summary>
        Task HideExtraElementsAsync(CancellationToken cancellationToken = default);

        /// <summary>
        /// Реорганизация календаря (2x4)
        /// </summary>
        Task ReorganizeCalendarAsync(CancellationToken cancellationToken = default);

        /// <summary>
        /// Применение всех трансформаций
        /// </summary>
        Task ApplyAllTransformationsAsync(CancellationToken cancellationToken = default);

        /// <summary>
        /// Восстановление трансформаций
        /// </summary>
        Task RestoreTransformationsAsync(CancellationToken cancellationToken = default);

        /// <summary>
        /// Получение состояния DOM (readyState)
        /// </summary>
        Task<string> GetDomReadyStateAsync(CancellationToken cancellationToken = default);

        /// <summary>
        /// Получение текущего URL
        /// </summary>
        Task<string> GetCurrentUrlAsync(CancellationToken cancellationToken = default);

        /// <summary>
        /// Проверка валидности сессии на странице
        /// </summary>
        Task<bool> IsSessionValidAsync(CancellationToken cancellationToken = default);

        /// <summary>
        /// Диагностика состояния авторизации на странице
        /// </summary>
        Task<string> DiagnoseAuthStateAsync(CancellationToken cancellationToken = default);

        /// <summary>
        /// Установка масштаба страницы
        /// </summary>
        Task ApplyZoomAsync(double zoomLevel, CancellationToken cancellationToken = default);

        /// <summary>
        /// Скрытие элементов на странице логина
        /// </summary>
        Task HideLoginPageElementsAsync(CancellationToken cancellationToken = default);
    }
}
