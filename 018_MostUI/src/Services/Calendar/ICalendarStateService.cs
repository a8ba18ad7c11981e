using System;

namespace Most.UI.Services.Calendar
{
    /// <summary>
    /// Состояния страницы календаря
    /// </summary>
    public enum CalendarPageState
    {
        /// <summary>
        /// Не инициализирован
        /// </summary>
        NotInitialized,

        /// <summary>
        /// Загрузка страницы
        /// </summary>
        Loading,

        /// <summary>
        /// Перезагрузка (F5)
        /// </summary>
        Reloading,

        /// <summary>
        /// Требуется авторизация
        /// </summary>
        AuthRequired,

        /// <summary>
        /// Идёт авторизация
        /// </summary>
        AuthInProgress,

        /// <summary>
        /// Авторизован
        /// </summary>
        Authenticated,

        /// <summary>
        /// Реорганизация DOM
        /// </summary>
        Reorganizing,

        /// <summary>
        /// Готов (календарь отображён)
        /// </summary>
        Ready,

        /// <summary>
        /// Ошибка
        /// </summary>
        Error,

        /// <summary>
        /// Страница логина
        /// </summary>
        LoginPage
    }

    /// <summary>
    /// Сервис управления состояниями календаря
    /// </summary>
    public interface ICalendarStateService
    {
        /// <summary>
        /// Текущее состояние
        /// </summary>
        CalendarPageState CurrentState { get; }

        /// <summary>
        /// Событие изменения состояния
        /// </summary>
        event Action<CalendarPageState, CalendarPageState> StateChanged;

        /// <summary>
        /// Попытка перехода в новое состояние
        /// </summary>
        void TransitionTo(CalendarPageState newState);

        /// <summary>
        /// Можно ли перейти в состояние
        /// </summary>
        bool CanTransitionTo(CalendarPageState newState);

        /// <summary>
        /// Сброс состояния
        /// </summary>
        void Reset();
    }
}
