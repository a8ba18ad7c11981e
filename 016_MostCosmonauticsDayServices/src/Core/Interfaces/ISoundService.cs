/*
 * Loads one sound asynchronously and reports success, then plays it with a fade-in, stops it with
 * a fade or at once, and sets its volume.
 */
using System;
using System.Threading.Tasks;

namespace Most.CosmonauticsDay.Services.Core.Interfaces
{
    public interface ISoundService : IDisposable
    {
        Task<bool> LoadAsync(string soundPath);
        void PlayWithFade(double targetVolume, double fadeInDuration);
        void StopWithFade(double fadeOutDuration);
        void StopImmediate();
        void SetVolume(double volume);
        bool IsLoaded { get; }
        bool IsPlaying { get; }
    }
}
