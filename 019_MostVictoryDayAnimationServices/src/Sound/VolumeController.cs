using System;
using Most.VictoryDayAnimation.Services.Core.Interfaces;

namespace Most.VictoryDayAnimation.Services.Sound
{
    /// <summary>
    /// Реализация контроллера громкости с учётом видимости окна.
    /// 
    /// Архитектура:
    /// - Состояния: окно видимо / скрыто
    /// - Переходы: SetWindowVisibility вычисляет новую громкость
    /// - Thread-safe: использует lock для синхронизации доступа
    /// </summary>
    public class VolumeController : IVolumeController
    {
        /// <summary>
        /// Базовый уровень громкости окна (0.0 - 1.0).
        /// Это значение НЕ зависит от видимости — это максимальная громкость,
        /// которая будет применена когда окно видимо.
        /// </summary>
        private double _baseVolume = 1.0;
        
        /// <summary>Окно видимо/полный экран = true, скрыто = false</summary>
        private bool _isWindowVisible = true;
        
        /// <summary>Монитор для thread-safe доступа</summary>
        private readonly object _lock = new object();

        /// <summary>
        /// Событие смены эффективной громкости.
        /// </summary>
        public event Action<double> EffectiveVolumeChanged;

        /// <summary>Получает КОНЕЧНУЮ эффективную громкость с учётом всех факторов</summary>
        public double GetEffectiveVolume()
        {
            // A hidden window always yields 0. The base volume is kept and applies again once the
            // window is shown.
            lock (_lock)
            {
                // Окно НЕ видимо = 0, окно видимо = _baseVolume
                return _isWindowVisible ? _baseVolume : 0.0;
            }
        }

        /// <summary>Устанавливает видимость окна с автоматическим пересчётом громкости</summary>
        public void SetWindowVisibility(bool isVisible)
        {
            lock (_lock)
            {
                // The event is raised only on an actual change, and inside the lock, so handlers
                // run while the lock is held. GetEffectiveVolume takes the same lock again, which
                // the C# lock allows.
                if (_isWindowVisible != isVisible)
                {
                    _isWindowVisible = isVisible;
                    
                    // Получаем новую эффективную громкость
                    double effectiveVol = GetEffectiveVolume();
                    
                    // Публикуем событие, чтобы слушатели применили новую громкость
                    EffectiveVolumeChanged?.Invoke(effectiveVol);
                }
            }
        }
        
        /// <summary>Устанавливает базовую громкость окна (0.0 - 1.0)</summary>
        public void SetBaseVolume(double baseVolume)
        {
            lock (_lock)
            {
                if (Math.Abs(_baseVolume - baseVolume) > 0.001)
                {
                    // Clamped to 0..1; for example, 1.5 becomes 1.0. The event still fires while
                    // the window is hidden, then carrying 0.
                    _baseVolume = Math.Max(0.0, Math.Min(1.0, baseVolume));
                    
                    double effectiveVol = GetEffectiveVolume();
                    EffectiveVolumeChanged?.Invoke(effectiveVol);
                }
            }
        }
    }
}
