/*
 * Wraps one AudioService behind ISoundService and forwards loading, fades, stops and volume to it,
 * returning early once disposed.
 */
using System;
using System.Threading.Tasks;
using Most.WomensDayAnimation.Services.Core.Interfaces;

namespace Most.WomensDayAnimation.Services
{
    public class SoundService : ISoundService
    {
        private readonly AudioService _audioService;
        private bool _isDisposed;
        /// <summary>
        /// Both properties read straight from AudioService, so IsLoaded only turns true after the
        /// player has raised MediaOpened.
        /// </summary>
        public bool IsLoaded => _audioService.IsLoaded;

        public bool IsPlaying => _audioService.IsPlaying;
        private double _currentVolume; // Сохраняем текущую громкость

        public SoundService()
        {
            _audioService = new AudioService();
        }

        public async Task<bool> LoadAsync(string soundPath)
        {
            if (_isDisposed)
                return false;

            return await _audioService.LoadAsync(soundPath);
        }

        /// <summary>
        /// Checks IsLoaded as well, and passes the volume unclamped; AudioService clamps it to the
        /// range 0 to 1.
        /// </summary>
        public void PlayWithFade(double targetVolume, double fadeInDuration)
        {
            if (_isDisposed || !_audioService.IsLoaded)
                return;

            _currentVolume = targetVolume; // Сохраняем
            _audioService.PlayWithFade(targetVolume, fadeInDuration);
        }

        public void StopWithFade(double fadeOutDuration)
        {
            if (_isDisposed)
                return;

            _audioService.StopWithFade(fadeOutDuration);
        }

        public void StopImmediate()
        {
            if (_isDisposed)
                return;

            _audioService.StopImmediate();
        }

        public void SetVolume(double volume)
        {
            if (_isDisposed)
                return;

            _currentVolume = volume;
            _audioService.SetVolume(volume);
        }
        /// <summary>
        /// Also disposes the wrapped AudioService, which closes the player and deletes its
        /// temporary sound file.
        /// </summary>
        public void Dispose()
        {
            if (_isDisposed)
                return;

            _isDisposed = true;
            _audioService?.Dispose();
        }
    }
}
