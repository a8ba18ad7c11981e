using System;
using System.Collections.Generic;
using Most.NewYearAnimation.Config;
using Most.NewYearAnimation.Services.Core.DTO;

namespace Most.NewYearAnimation.Services.Core.Interfaces
{
    /// <summary>
    /// Сервис для управления сугробами снега
    /// </summary>
    public interface ISnowPileService : IDisposable
    {
        /// <summary>
        /// Инициализация сервиса
        /// </summary>
        void Initialize(SnowAnimationConfig config);

        /// <summary>
        /// Добавляет снежинку в сугроб с указанием размеров канваса
        /// </summary>
        void AccumulateSnowflake(SnowflakeData snowflake, double canvasWidth, double canvasHeight);

        /// <summary>
        /// Возвращает список всех сугробов
        /// </summary>
        IReadOnlyList<SnowPileData> GetPiles(double canvasHeight);

        /// <summary>
        /// Очищает сугробы в указанном диапазоне
        /// </summary>
        void ClearPilesInRange(double startX, double endX);

        /// <summary>
        /// Полностью очищает все сугробы
        /// </summary>
        void ClearAll();

        /// <summary>
        /// Takes a ball position and a float radius instead of the double X bounds used by
        /// ClearPilesInRange, so callers pass the ball's own geometry rather than a span.
        /// </summary>
        void ClearPilesInSnowBallRange(Vector2 snowBallPosition, float snowBallRadius);
        /// <summary>
        /// Получает общее количество снега во всех сугробах
        /// </summary>
        int TotalSnowCount { get; }

        /// <summary>
        /// Порог общего количества снега, при котором вызывается снегоуборочная машина
        /// </summary>
        double AutoCallThreshold { get; set; }

        /// <summary>
        /// Событие изменения общего количества снега
        /// </summary>
        event Action<int> TotalSnowCountChanged;

        /// <summary>
        /// Событие запроса вызова снегоуборочной машины
        /// </summary>
        event Action<double> AutoCallSnowplowRequested;
    }
}
