using System;
using System.Threading.Tasks;
using Most.NewYearAnimation.ViewModels;
using Most.NewYearAnimation.Services.Core.Interfaces;

namespace Most.NewYearAnimation.Services.Core
{
    /// <summary>
    /// Контроллер анимации снегопада
    /// </summary>
    public interface ISnowAnimationController : IDisposable
    {
        /// <summary>
        /// Запускает анимацию снегопада
        /// </summary>
        Task StartAsync();

        /// <summary>
        /// Останавливает анимацию снегопада
        /// </summary>
        Task StopAsync();

        /// <summary>
        /// Обновляет размер области анимации
        /// </summary>
        void UpdateSize(double width, double height);

        /// <summary>
        /// Возвращает ViewModel анимации
        /// </summary>
        SimplifiedMainViewModel GetViewModel();

        /// <summary>
        /// Получает состояние анимации
        /// </summary>
        AnimationState GetAnimationState();
    }
}
