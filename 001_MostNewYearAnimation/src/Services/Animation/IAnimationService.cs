using System.Collections.Generic;
using System.Windows.Controls;

namespace Most.NewYearAnimation.Services.Animation
{
    /// <summary>
    /// Интерфейс для расчета анимации гирлянды
    /// </summary>
    public interface IAnimationService
    {
        /// <summary>
        /// Инициализирует сегменты для заданной панели
        /// </summary>
        void InitializeSegments(Panel hostPanel);

        /// <summary>
        /// Обновляет состояние анимации
        /// </summary>
        /// <param name="deltaTime">Время, прошедшее с последнего обновления</param>
        void UpdateAnimation(double deltaTime);

        /// <summary>
        /// Получает список анимированных лампочек
        /// </summary>
        List<AnimatedBulb> GetAnimatedBulbs();

        /// <summary>
        /// Устанавливает текущий режим анимации
        /// </summary>
        /// <param name="mode">Режим анимации (0-3)</param>
        void SetMode(int mode);

        /// <summary>
        /// Устанавливает видимость гирлянды
        /// </summary>
        void SetVisible(bool visible);

        /// <summary>
        /// Текущее состояние анимации
        /// </summary>
        AnimationState GetState();
    }
}
