using Most.Common;
using System;

namespace Most.UI.Services.Calendar
{
    /// <summary>
    /// Результат выполнения оркестратора.
    /// </summary>
    public class OrchestratorResult
    {
        /// <summary>Успешно ли выполнен анализ.</summary>
        public bool Success { get; set; }

        /// <summary>Сообщение об ошибке при неудаче.</summary>
        public string? ErrorMessage { get; set; }

        /// <summary>Финальное состояние.</summary>
        public OrchestratorState FinalState { get; set; }

        /// <summary>Количество выполненных попыток.</summary>
        public int AttemptsCount { get; set; }

        /// <summary>Время выполнения.</summary>
        public TimeSpan ElapsedTime { get; set; }
    }
}
