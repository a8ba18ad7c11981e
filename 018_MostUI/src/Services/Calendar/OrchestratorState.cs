namespace Most.UI.Services.Calendar
{
    /// <summary>
    /// Состояние оркестратора календаря
    /// </summary>
    public enum OrchestratorState
    {
        /// <summary>
        /// Idle is 0, so an unset state reads as Idle; Error and Blocked follow Ready.
        /// </summary>
        Idle,              // Бездействие
        PreCheck,          // Предварительная проверка
        Navigation,       // Навигация на календарь
        Authorization,    // Авторизация
        Transformation,   // Трансформация DOM
        Ready,            // Готово
        Error,            // Ошибка
        Blocked           // Заблокировано
    }
}
