/*
 * Keeps a base volume and a window-visible flag under one lock and reports the volume that should
 * actually be heard: the base volume while visible, zero while hidden. Both setters raise
 * EffectiveVolumeChanged only when their input changes, and they raise it while still holding the
 * lock.
 */
using System;
using Most.WomensDayAnimation.Services.Core.Interfaces;

namespace Most.WomensDayAnimation.Services.Sound
{
    /// <summary>
    /// Volume controller for animation sound using Calculated Effective Volume logic.
    /// Combines base volume setting with window visibility state.
    /// </summary>
    public class VolumeController : IVolumeController
    {
        public event Action<double> EffectiveVolumeChanged;

        double _baseVolume = 1.0;
        bool _isWindowVisible = true;
        readonly object _lock = new object();

        public double GetEffectiveVolume()
        {
            lock (_lock)
            {
                return _isWindowVisible ? _baseVolume : 0.0;
            }
        }

        public void SetWindowVisibility(bool isVisible)
        {
            lock (_lock)
            {
                if (_isWindowVisible != isVisible)
                {
                    _isWindowVisible = isVisible;
                    var effectiveVolume = GetEffectiveVolume();
                    EffectiveVolumeChanged?.Invoke(effectiveVolume);
                }
            }
        }

        public void SetBaseVolume(double baseVolume)
        {
            lock (_lock)
            {
                // Differences of 0.001 or less are ignored. The stored value is clamped to 0..1,
                // so setting 1.7 stores 1.0 and setting -0.2 stores 0.0.
                if (Math.Abs(_baseVolume - baseVolume) > 0.001)
                {
                    _baseVolume = Math.Max(0.0, Math.Min(1.0, baseVolume));
                    var effectiveVolume = GetEffectiveVolume();
                    EffectiveVolumeChanged?.Invoke(effectiveVolume);
                }
            }
        }
    }
}
