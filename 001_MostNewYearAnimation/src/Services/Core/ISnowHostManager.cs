using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using SkiaSharp.Views.Desktop;

namespace Most.NewYearAnimation.Services.Core
{
    /// <summary>
    /// Менеджер хоста для анимации снега
    /// </summary>
    public interface ISnowHostManager : IDisposable
    {
        /// <summary>
        /// Инициализирует хост для снега
        /// </summary>
        Task InitializeHost(Panel hostPanel);

        /// <summary>
        /// Прикрепляет рендерер к хосту
        /// </summary>
        void AttachRenderer(Action<SKPaintSurfaceEventArgs> onPaint);

        /// <summary>
        /// Открепляет рендерер от хоста
        /// </summary>
        void DetachRenderer();

        /// <summary>
        /// Запрашивает перерисовку 
        /// </summary>
        void InvalidateVisual();

        /// <summary>
        /// Текущие размеры хоста
        /// </summary>
        double ActualWidth { get; }
        /// <summary>
        /// Read at call time. Subscribe to SizeChanged rather than caching either size.
        /// </summary>
        double ActualHeight { get; }

        /// <summary>
        /// Событие изменения размера хоста
        /// </summary>
        event EventHandler SizeChanged;

        /// <summary>
        /// Returns object, so callers must cast it to the element type they expect.
        /// </summary>
        object GetElement();
    }
}
