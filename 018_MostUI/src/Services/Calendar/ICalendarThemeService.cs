using System.Threading;
using System.Threading.Tasks;

namespace Most.UI.Services.Calendar
{
    /// <summary>
    /// Сервис управления темой календаря
    /// </summary>
    public interface ICalendarThemeService
    {
        /// <summary>
        /// Установка фона календаря по теме
        /// </summary>
        Task ApplyThemeBackgroundAsync(CancellationToken cancellationToken = default);

        /// <summary>
        /// Получение текущей темы
        /// </summary>
        string GetCurrentTheme();
    }
}
