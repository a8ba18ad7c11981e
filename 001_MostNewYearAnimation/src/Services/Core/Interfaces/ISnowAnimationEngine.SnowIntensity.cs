using System;
using Most.NewYearAnimation.Config;
using SkiaSharp;
using Most.NewYearAnimation.Services.Core.DTO;

namespace Most.NewYearAnimation.Services.Core.Interfaces
{
    /// <summary>
    /// Движок анимации снегопада без привязки к конкретной библиотеке рендеринга
    /// </summary>
    public partial interface ISnowAnimationEngine : IDisposable
    {
        #region События
        /// <summary>
        /// Событие изменения интенсивности снегопада
        /// </summary>
        event Action<float> SnowIntensityChanged;
        #endregion
    }
}
