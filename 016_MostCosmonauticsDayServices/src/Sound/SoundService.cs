using System;
using Most.CosmonauticsDay.Services.Core.Interfaces;

namespace Most.CosmonauticsDay.Services.Sound
{
    /// <summary>
    /// Сервис управления звуком (обертка над AudioService)
    /// </summary>
    public class SoundService : ISoundService, IDisposable
    {
        /// <summary>
        /// A thin forward to AudioService with its own disposed flag. Disposing it disposes the
        /// AudioService.
        /// </summary>
        private readonly AudioService _audioService;
        private bool _isDisposed;
        private double _currentVolume;

        /// <summary>
        /// Признак загрузки звука
        /// </summary>
        public bool IsLoaded => _audioService.IsLoaded;

        /// <summary>
        /// Признак воспроизведения
        /// </summary>
        public bool IsPlaying => _audioService.IsPlaying;

        /// <summary>
        /// Конструктор
        /// </summary>
        public SoundService()
        {
            _audioService = new AudioService();
        }

        /// <summary>
        /// Асинхронная загрузка звука
        /// </summary>
        public async System.Threading.Tasks.Task<bool> LoadAsync(string soundPath)
        {
            if (_isDisposed)
                return false;

            return await _audioService.LoadAsync(soundPath);
        }

        /// <summary>
        /// Воспроизведение с плавным изменением громкости
        /// </summary>
        public void PlayWithFade(double targetVolume, double fadeInDuration)
        {
            // Before MediaOpened this is a silent no-op, e.g. when a launch starts while the
            // preload is still running.
            if (_isDisposed || !_audioService.IsLoaded)
                return;

            _currentVolume = targetVolume;
            _audioService.PlayWithFade(targetVolume, fadeInDuration);
        }

        /// <summary>
        /// Остановка с плавным затуханием
        /// </summary>
        public void StopWithFade(double fadeOutDuration)
        {
            if (_isDisposed)
                return;

            // No IsLoaded check here, because AudioService ignores the call unless its own
            // playback is active.
            _audioService.StopWithFade(fadeOutDuration);
        }

        /// <summary>
        /// Экстренная остановка
        /// </summary>
        public void StopImmediate()
        {
            if (_isDisposed)
                return;

            _audioService.StopImmediate();
        }

        /// <summary>
        /// Установка громкости
        /// </summary>
        public void SetVolume(double volume)
        {
            if (_isDisposed)
                return;

            _currentVolume = volume;
            _audioService.SetVolume(volume);
        }

        /// <summary>
        /// Освобождение ресурсов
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
