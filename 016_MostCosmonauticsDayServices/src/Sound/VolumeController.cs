using System;
using Most.CosmonauticsDay.Services.Core.Interfaces;

namespace Most.CosmonauticsDay.Services.Sound
{
    /// <summary>
    /// Контроллер громкости - управляет фактической громкостью на основе состояния окна
    /// </summary>
    public class VolumeController : IVolumeController
    {
        /// <summary>
        /// Defaults are a visible window and full volume until SetBaseVolume is called.
        /// </summary>
        private double _baseVolume = 1.0;
        private bool _isWindowVisible = true;
        private readonly object _lock = new object();

        /// <summary>
        /// Событие изменения фактической громкости
        /// </summary>
        public event Action<double> EffectiveVolumeChanged;

        /// <summary>
        /// Получение текущей фактической громкости
        /// </summary>
        public double GetEffectiveVolume()
        {
            // The lock is reentrant, so the nested call from the setters below does not deadlock.
            lock (_lock)
            {
                // Если окно скрыто - звук должен быть тихим (но играть для синхронизации)
                // Если окно видно - звук должен быть на базовой громкости
                return _isWindowVisible ? _baseVolume : 0.0;
            }
        }

        /// <summary>
        /// Установка видимости окна
        /// </summary>
        public void SetWindowVisibility(bool isVisible)
        {
            lock (_lock)
            {
                // Handlers run inside the lock, on the caller's thread.
                if (_isWindowVisible != isVisible)
                {
                    _isWindowVisible = isVisible;
                    double volume = GetEffectiveVolume();
                    EffectiveVolumeChanged?.Invoke(volume);
                }
                else
                {
                    // Raised even when visibility is unchanged, so each call re-sends the current
                    // level.
                    EffectiveVolumeChanged?.Invoke(GetEffectiveVolume());
                }
            }
        }

        /// <summary>
        /// Установка базовой громкости
        /// </summary>
        public void SetBaseVolume(double baseVolume)
        {
            lock (_lock)
            {
                // Compared against the unclamped input. For example, a base of 1.0 and a request
                // of 1.5 still raise the event, then clamp to 1.0, while a change of 0.0005 is
                // ignored.
                if (Math.Abs(_baseVolume - baseVolume) > 0.001)
                {
                    _baseVolume = Math.Max(0, Math.Min(1, baseVolume));
                    double volume = GetEffectiveVolume();
                    EffectiveVolumeChanged?.Invoke(volume);
                }
            }
        }
    }
}
