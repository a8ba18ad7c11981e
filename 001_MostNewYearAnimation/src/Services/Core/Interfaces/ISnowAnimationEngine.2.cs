using System;
using Most.NewYearAnimation.Config;
using SkiaSharp;
using Most.NewYearAnimation.Services.Core.DTO;

namespace Most.NewYearAnimation.Services.Core.Interfaces
{
    /// <summary>
    /// Движок анимации снегопада без привязки к конкретной библиотеке рендеринга
    /// </summary>
    public interface ISnowAnimationEngine : IDisposable
    {
        #region Методы управления
        /// <summary>
        /// Инициализирует движок с заданной конфигурацией и битмапом машины
        /// </summary>
        void Initialize(SnowAnimationConfig config, SKBitmap machineBitmap);

        /// <summary>
        /// Запускает анимацию
        /// </summary>
        void Start();

        /// <summary>
        /// Останавливает анимацию
        /// </summary>
        void Stop();

        /// <summary>
        /// Приостанавливает анимацию
        /// </summary>
        void Pause();

        /// <summary>
        /// Volume comes from a Func, so the engine reads it on demand. A provider that returns the
        /// current effective volume reflects later changes without another setter call.
        /// </summary>
        void SetSnowplowVolumeProvider(Func<double> volumeProvider);

        /// <summary>
        /// Возобновляет анимацию
        /// </summary>
        void Resume();

        /// <summary>
        /// Обновляет состояние анимации
        /// </summary>
        void Update(double deltaTime, double canvasWidth, double canvasHeight);

        /// <summary>
        /// Включает или выключает снегопад
        /// </summary>
        void SetSnowEnabled(bool enabled);

        /// <summary>
        /// Устанавливает интенсивность снегопада (от 0 до 1)
        /// </summary>
        void SetSnowIntensity(float intensity);

        /// <summary>
        /// Добавляет снежинки в анимацию
        /// </summary>
        void AddSnowflakes(int count);

        /// <summary>
        /// Запрашивает запуск снегоуборочной машины
        /// </summary>
        void RequestSnowplow();

        /// <summary>
        /// Проверяет, запущена ли в данный момент снегоуборочная машина
        /// </summary>
        bool IsSnowplowRunning { get; }
        /// <summary>
        /// Gives the overall animation state, while IsSnowplowRunning answers only whether the
        /// machine is active.
        /// </summary>
        AnimationState GetAnimationState();
        #endregion

        #region События
        /// <summary>
        /// Событие изменения общего количества снега
        /// </summary>
        event Action<int> TotalSnowCountChanged;

        /// <summary>
        /// Событие изменения состояния снегоуборочной машины
        /// </summary>
        event Action<bool> SnowplowStateChanged;

        /// <summary>
        /// Событие изменения интенсивности снегопада
        /// </summary>
        event Action<float> SnowIntensityChanged;
        #endregion
    }
}
