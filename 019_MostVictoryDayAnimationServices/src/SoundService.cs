/*
 * Puts the AudioService that it creates and owns behind ISoundService. Every call is forwarded to
 * it, and once disposed this wrapper ignores every call. Play is also refused until the audio
 * service reports the media as loaded.
 */
using System;
using System.Threading.Tasks;
using Most.VictoryDayAnimation.Services.Core.Interfaces;

namespace Most.VictoryDayAnimation.Services
{
    /// <summary>
    /// Обёртка над AudioService с интерфейсом ISoundService
    /// </summary>
    public class SoundService : ISoundService, IDisposable
    {
        private readonly AudioService _audioService;
        private bool _isDisposed;
        private double _currentVolume;

        public bool IsLoaded => _audioService.IsLoaded;
        public bool IsPlaying => _audioService.IsPlaying;

        public SoundService()
        {
            _audioService = new AudioService();
        }

        public async Task<bool> LoadAsync(string soundPath)
        {
            if (_isDisposed) return false;
            return await _audioService.LoadAsync(soundPath);
        }

        public void PlayWithFade(double targetVolume, double fadeInDuration)
        {
            // The inner service makes the same loaded check, so a play request made before
            // MediaOpened is dropped in both layers.
            if (_isDisposed || !_audioService.IsLoaded) return;

            _currentVolume = targetVolume;
            _audioService.PlayWithFade(targetVolume, fadeInDuration);
        }

        public void StopWithFade(double fadeOutDuration)
        {
            if (_isDisposed) return;
            _audioService.StopWithFade(fadeOutDuration);
        }

        public void StopImmediate()
        {
            if (_isDisposed) return;
            _audioService.StopImmediate();
        }

        public void SetVolume(double volume)
        {
            if (_isDisposed) return;

            _currentVolume = volume;
            _audioService.SetVolume(volume);
        }

        /// <summary>
        /// Disposing the wrapper disposes the inner service, which closes the player and deletes
        /// its temporary file.
        /// </summary>
        public void Dispose()
        {
            if (_isDisposed) return;
            _isDisposed = true;

            _audioService?.Dispose();
        }
    }
}
