using System;
using System.Collections.Generic;
using Most.NewYearAnimation.Config;
using Most.NewYearAnimation.Services.Core.DTO;

namespace Most.NewYearAnimation.Services.Core.Interfaces
{
    /// <summary>
    /// Сервис физики снега
    /// </summary>
    public interface ISnowPhysicsService : IDisposable
    {
        /// <summary>
        /// Инициализация сервиса
        /// </summary>
        void Initialize(SnowAnimationConfig config);

        /// <summary>
        /// Обновляет состояние всех снежинок
        /// </summary>
        void Update(double deltaTime, double canvasWidth, double canvasHeight, bool isSnowEnabled);

        /// <summary>
        /// Возвращает список всех активных снежинок
        /// </summary>
        IReadOnlyList<SnowflakeData> GetSnowflakes();

        /// <summary>
        /// Добавляет снежинки напрямую в массив активных снежинок с указанием размеров области
        /// </summary>
        void AddSnowflakes(int count, double canvasWidth, double canvasHeight);

        /// <summary>
        /// Полностью очищает все снежинки
        /// </summary>
        void Clear();

        /// <summary>
        /// Событие, возникающее при накоплении снежинки
        /// </summary>
        event Action<SnowflakeData> SnowflakeAccumulated;

        /// <summary>
        /// Starting snow is separate from the isSnowEnabled flag passed to Update. The ramp length
        /// in config is SnowStartDurationSeconds, 0.05 s by default.
        /// </summary>
        void StartGradualSnow();
        /// <summary>
        /// This is distinct from Clear, which is documented as removing every snowflake outright.
        /// </summary>
        void StopSnow();
    }
}
