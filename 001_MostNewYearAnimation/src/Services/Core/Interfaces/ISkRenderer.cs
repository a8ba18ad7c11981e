using System;
using System.Collections.Generic;
using Most.NewYearAnimation.Config;
using SkiaSharp;
using Most.NewYearAnimation.Services.Core.DTO;

namespace Most.NewYearAnimation.Services.Core.Interfaces
{
    /// <summary>
    /// Интерфейс для рендерера анимации с поддержкой SkiaSharp
    /// </summary>
    public interface ISkRenderer : IDisposable
    {
        /// <summary>
        /// Инициализирует рендерер
        /// </summary>
        void Initialize(SnowAnimationConfig config);

        /// <summary>
        /// Устанавливает битмапу машины
        /// </summary>
        void SetMachineBitmap(SKBitmap bitmap);
        /// <summary>
        /// This is separate from Initialize and SetMachineBitmap, so resources can be loaded before
        /// the first Render call.
        /// </summary>
        void PreloadResources();

        /// <summary>
        /// Выполняет отрисовку анимации
        /// </summary>
        void Render(SKCanvas canvas, double dpiScaleX, double dpiScaleY,
                   IReadOnlyList<SnowflakeData> snowflakes,
                   IReadOnlyList<SnowPileData> snowPiles,
                   SnowplowData snowplow,
                   SnowBallData snowBall,
                   IReadOnlyList<SnowplowSmokeParticleData> smokeParticles);
    }
}
