using System;
using System.Threading.Tasks;
using System.Windows.Controls;

namespace Most.CosmonauticsDay.Services
{
    /// <summary>
    /// Сервис для управления анимацией на экране
    /// </summary>
    public interface IAnimationService : IDisposable
    {
        /// <summary>
        /// Запустить анимацию
        /// </summary>
        /// <param name="hostPanel">Панель для добавления элементов анимации</param>
        /// <returns>Задача выполнения</returns>
        Task StartAsync(Panel hostPanel);
        
        /// <summary>
        /// Остановить анимацию
        /// </summary>
        /// <returns>Задача выполнения</returns>
        Task StopAsync();
        
        /// <summary>
        /// Включить/выключить анимацию
        /// </summary>
        /// <param name="isEnabled">Состояние анимации</param>
        void SetAnimationEnabled(bool isEnabled);
        
        /// <summary>
        /// Изменить видимость окна (для управления таймером)
        /// </summary>
        /// <param name="isVisible">Видимо ли окно</param>
        void SetWindowVisibility(bool isVisible);
        
        /// <summary>
        /// Получить модель представления главного окна
        /// </summary>
        /// <returns>Модель представления</returns>
        Most.CosmonauticsDay.ViewModels.MainViewModel GetMainViewModel();
        
        /// <summary>
        /// Получить настройки звука по умолчанию
        /// </summary>
        /// <returns>Громкость по умолчанию</returns>
        double GetDefaultSoundVolume();
        
        /// <summary>
        /// Событие, возникающее при завершении анимации
        /// </summary>
        event Action AnimationCompleted;
    }
}
