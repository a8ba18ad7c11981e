using System.Collections.Generic;

namespace Most.CosmonauticsDay.Services.Animation
{
    /// <summary>
    /// Интерфейс сервиса анимации гирлянды
    /// </summary>
    public interface IAnimationService
    {
        /// <summary>
        /// Инициализировать сегменты на основе размеров окна
        /// </summary>
        void InitializeSegments(System.Windows.Controls.Panel hostPanel);

        /// <summary>
        /// Обновить анимацию (вызывается каждый кадр)
        /// </summary>
        void UpdateAnimation(double deltaTime);

        /// <summary>
        /// Получить список анимированных огоньков для отрисовки
        /// </summary>
        List<AnimatedBulb> GetAnimatedBulbs();

        /// <summary>
        /// Установить режим анимации
        /// </summary>
        void SetMode(int mode);

        /// <summary>
        /// Включить/выключить видимость анимации
        /// </summary>
        void SetVisible(bool visible);

        /// <summary>
        /// Получить текущее состояние анимации
        /// </summary>
        AnimationState GetState();
    }
}
