/*
 * Wraps an AudioService it creates and owns behind ISoundService, forwarding each call unless the
 * instance is disposed; after that LoadAsync returns false and the other methods do nothing.
 * IsLoaded and IsPlaying read straight from the AudioService.
 */
using Most.NewYearAnimation.Services.Core.Interfaces;
using System;
using System.Threading.Tasks;

namespace Most.NewYearAnimation.Services.Sound
{
    public class SoundService : ISoundService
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
            // Playback is not attempted until a sound has loaded, so calls made before the
            // background preload finishes are dropped.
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

        public void Dispose()
        {
            // Second and later calls return early, so the AudioService is disposed only once.
            if (_isDisposed) return;
            _isDisposed = true;
            _audioService?.Dispose();
        }
    }
}
