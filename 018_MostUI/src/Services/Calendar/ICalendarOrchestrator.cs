using System;
using System.Threading;
using System.Threading.Tasks;

namespace Most.UI.Services.Calendar
{
    /// <summary>
    /// Оркестратор календаря - главный координатор
    /// </summary>
    public interface ICalendarOrchestrator
    {
        /// <summary>
        /// Событие - изменение состояния оркестратора
        /// </summary>
        event Action<OrchestratorState> StateChanged;

        /// <summary>
        /// Текущее состояние
        /// </summary>
        OrchestratorState CurrentState { get; }

        /// <summary>
        /// Полный цикл открытия календаря
        /// </summary>
        Task<OrchestratorResult> OpenCalendarAsync(CancellationToken cancellationToken = default);

        /// <summary>
        /// Перезагрузка
        /// </summary>
        Task<OrchestratorResult> RefreshAsync(CancellationToken cancellationToken = default);

        /// <summary>
        /// Сброс состояния
        /// </summary>
        void Reset();

        /// <summary>
        /// Установка состояния навигации
        /// </summary>
        void SetState(OrchestratorState newState);
    }
}
