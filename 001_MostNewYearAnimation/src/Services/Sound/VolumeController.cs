/*
 * Computes the sound volume to apply: the base volume while the window is visible and 0 while it
 * is hidden. EffectiveVolumeChanged is raised whenever visibility or the base volume changes.
 */
using System;

namespace Most.NewYearAnimation.Services.Sound
{
    public class VolumeController : Core.Interfaces.IVolumeController
    {
        private double _baseVolume = 1.0;
        private bool _isWindowVisible = true;
        private readonly object _lock = new object();

        public event Action<double> EffectiveVolumeChanged;

        public double GetEffectiveVolume()
        {
            lock (_lock)
            {
                // ЕСЛИ ОКНО СВЕРНУТО - ГРОМКОСТЬ 0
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
                    double newVolume = GetEffectiveVolume();
                    // The event is raised while the lock is held, so handlers run inside it; the
                    // nested GetEffectiveVolume call works because C# locks are reentrant on the
                    // same thread.
                    EffectiveVolumeChanged?.Invoke(newVolume);
                }
            }
        }

        public void SetBaseVolume(double baseVolume)
        {
            lock (_lock)
            {
                // Changes under 0.001 are ignored, but the check uses the unclamped value, so
                // setting 1.5 when the base is 1.0 stores 1.0 again and still raises the event.
                if (Math.Abs(_baseVolume - baseVolume) > 0.001)
                {
                    _baseVolume = Math.Max(0.0, Math.Min(1.0, baseVolume));
                    double newVolume = GetEffectiveVolume();
                    EffectiveVolumeChanged?.Invoke(newVolume);
                }
            }
        }
    }
}
