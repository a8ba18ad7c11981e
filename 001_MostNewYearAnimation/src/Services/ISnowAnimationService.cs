using Most.NewYearAnimation.ViewModels;
using System.Threading.Tasks;
using System.Windows.Controls;

namespace Most.NewYearAnimation.Services
{
    /// <summary>
    /// Интерфейс сервиса анимации снега (RU: управление снегопадом; EN: snow animation service)
    /// </summary>
    public interface ISnowAnimationService
    {
        /// <summary>
        /// Запуск анимации (RU: инициализация и старт; EN: init and start)
        /// </summary>
        Task StartAsync(Panel hostPanel);

        /// <summary>
        /// Остановка анимации (RU: остановить и очистить; EN: stop and reset)
        /// </summary>
        Task StopAsync();

        /// <summary>
        /// Включить/выключить снег (RU: вкл/выкл; EN: toggle snow)
        /// </summary>
        void SetSnowEnabled(bool isEnabled);

       
        /// <summary>
        /// Returns the view model that the service exposes for binding.
        /// </summary>
        SimplifiedMainViewModel GetSimplifiedViewModel();

        double GetDefaultSoundVolume();

        /// <summary>
        /// Passes on whether the host window is shown. IVolumeController takes the same flag for
        /// its volume handling.
        /// </summary>
        void SetWindowVisibility(bool isVisible);
    }
}
