using System;
using System.Threading.Tasks;

namespace Most.NewYearAnimation.Services.Core.Interfaces
{
    /// <summary>
    /// Сервис для воспроизведения звуков в анимации снегоуборочной машины
    /// </summary>
    public interface ISoundService : IDisposable
    {
        /// <summary>
        /// Загружает аудиофайл с указанным путем
        /// </summary>
        Task<bool> LoadAsync(string soundPath);

        /// <summary>
        /// Запускает воспроизведение с плавным увеличением громкости
        /// </summary>
        void PlayWithFade(double targetVolume, double fadeInDuration);

        /// <summary>
        /// Останавливает воспроизведение с плавным затуханием
        /// </summary>
        void StopWithFade(double fadeOutDuration);

        /// <summary>
        /// Немедленно останавливает воспроизведение
        /// </summary>
        void StopImmediate();

        /// <summary>
        /// Устанавливает громкость воспроизведения
        /// </summary>
        void SetVolume(double volume);

        /// <summary>
        /// Определяет, загружен ли аудиофайл
        /// </summary>
        bool IsLoaded { get; }

        /// <summary>
        /// Определяет, воспроизводится ли звук в данный момент
        /// </summary>
        bool IsPlaying { get; }
    }
}
