using System;
using System.Collections.Generic;
using SkiaSharp;
using Most.NewYearAnimation.Services.Animation;

namespace Most.NewYearAnimation.Services.Rendering
{
    /// <summary>
    /// Интерфейс для рендеринга гирлянды
    /// </summary>
    public interface IRenderService : IDisposable
    {
        /// <summary>
        /// Рендерит гирлянду на холсте
        /// </summary>
        void Render(SKCanvas canvas, float visibility, List<AnimatedBulb> bulbs, float width, float height);

        /// <summary>
        /// Предзагружает необходимые ресурсы для рендеринга
        /// </summary>
        void PrepareResources();
    }
}
