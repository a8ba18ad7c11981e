using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Controls;
using Most.NewYearAnimation.Config;

namespace Most.NewYearAnimation.Services
{
    /// <summary>
    /// Интерфейс сервиса гирлянды (RU: управление гирляндой; EN: garland service)
    /// </summary>
    public interface IGarlandService : IDisposable
    {
        /// <summary>
        /// Запуск гирлянды (RU: инициализация UI и анимации; EN: start garland UI and animation)
        /// </summary>
        Task StartAsync(Panel hostPanel);

        /// <summary>
        /// Остановка гирлянды (RU: останавливает анимацию и скрывает UI; EN: stop garland)
        /// </summary>
        Task StopAsync();

        /// <summary>
        /// Переключить видимость (RU: show/hide; EN: toggle visibility)
        /// </summary>
        void SetVisible(bool visible);

        /// <summary>
        /// Принудительно установить режим (RU: установка режима; EN: set mode)
        /// </summary>
        void SetMode(int mode);

        /// <summary>
        /// Получить текущее состояние (RU: состояние; EN: current state)
        /// </summary>
        GarlandState GetState();
    }

    namespace Animation
    {
        /// <summary>
        /// Сервис гирлянды с привязкой к провод (RU: электрическая гирлянда на проводе; EN: wire-based electric garland)
        /// </summary>
        public interface IWireBasedGarlandService : IGarlandService
        {
            /// <summary>
            /// Получить точки провода (RU: список точек; EN: get wire points)
            /// </summary>
            /// <returns>Список точек провода в порядке от верхней к нижней</returns>
            List<SkiaSharp.SKPoint> GetWirePoints();
        }
    }
}
