using System;
using System.Collections.Generic;
using Most.NewYearAnimation.Config;
using SkiaSharp;
using Most.NewYearAnimation.Services.Core.DTO;

namespace Most.NewYearAnimation.Services.Core.Interfaces
{
    /// <summary>
    /// Сервис снегоуборочной машины
    /// </summary>
    public interface ISnowplowService : IDisposable
    {
        /// <summary>
        /// Инициализация сервиса
        /// </summary>
        void Initialize(SnowAnimationConfig config, SKBitmap machineBitmap);

        /// <summary>
        /// Запускает снегоуборочную машину
        /// </summary>
        void StartSnowplow(double canvasWidth, double canvasHeight);

        /// <summary>
        /// Останавливает снегоуборочную машину
        /// </summary>
        void StopSnowplow();

        /// <summary>
        /// Полностью сбрасывает состояние снегоуборочной машины
        /// </summary>
        void Reset();

        /// <summary>
        /// Обновляет состояние снегоуборочной машины
        /// </summary>
        void Update(double deltaTime, double canvasWidth, double canvasHeight);

        /// <summary>
        /// Очищает снежинки в области снежка
        /// </summary>
        void CleanSnowflakesWithSnowBall(List<SnowflakeData> snowflakes);

        /// <summary>
        /// Очищает сугробы в области снежка
        /// </summary>
        void CleanPilesWithSnowBall(ISnowPileService pileService);

        /// <summary>
        /// Собирает снег ковшом
        /// </summary>
        void CollectSnowInBucket(List<SnowflakeData> snowflakes, double canvasWidth, double canvasHeight);

        /// <summary>
        /// Получает данные о машине для рендеринга
        /// </summary>
        SnowplowData GetSnowplowData();

        /// <summary>
        /// Получает данные о снежке для рендеринга
        /// </summary>
        SnowBallData GetSnowBallData();

        /// <summary>
        /// Получает данные о частицах дыма для рендеринга
        /// </summary>
        IReadOnlyList<SnowplowSmokeParticleData> GetSmokeParticles();

        /// <summary>
        /// Проверяет, запущена ли снегоуборочная машина
        /// </summary>
        bool IsRunning { get; }

        /// <summary>
        /// Проверяет, включен ли снежок
        /// </summary>
        bool IsSnowBallEnabled { get; }

        /// <summary>
        /// Событие запуска снегоуборочной машины
        /// </summary>
        event Action SnowplowStarted;

        /// <summary>
        /// Событие окончания работы снегоуборочной машины
        /// </summary>
        event Action SnowplowFinished;

        /// <summary>
        /// Событие изменения количества собранного снега
        /// </summary>
        event Action<int> SnowCollectedChanged;
    }
}
