using System;

namespace Most.NewYearAnimation.Services.Core.Interfaces
{
    /// <summary>
    /// Контроллер для управления громкостью звука с учётом видимости окна
    /// </summary>
    public interface IVolumeController
    {
        /// <summary>
        /// Получает текущую эффективную громкость с учётом настроек
        /// </summary>
        double GetEffectiveVolume();

        /// <summary>
        /// Устанавливает флаг видимости окна для автоматического управления громкостью
        /// </summary>
        void SetWindowVisibility(bool isVisible);

        /// <summary>
        /// Устанавливает базовый уровень громкости
        /// </summary>
        void SetBaseVolume(double baseVolume);

        /// <summary>
        /// Событие изменения эффективной громкости
        /// </summary>
        event Action<double> EffectiveVolumeChanged;
    }
}
