using System;
using System.Threading.Tasks;

namespace Most.VictoryDayAnimation.Services.Core.Interfaces;

/// <summary>
/// Manages sound loading, playback, and volume control.
/// </summary>
public interface ISoundService : IDisposable
{
    /// <summary>
    /// Loads sound file asynchronously.
    /// </summary>
    /// <param name="soundPath">Path to sound file.</param>
    /// <returns>True if loaded successfully, false otherwise.</returns>
    Task<bool> LoadAsync(string soundPath);

    /// <summary>
    /// Starts playback with smooth volume increase (fade-in).
    /// </summary>
    /// <param name="targetVolume">Target volume level (0...1).</param>
    /// <param name="fadeInDuration">Fade-in duration in seconds.</param>
    void PlayWithFade(double targetVolume, double fadeInDuration);

    /// <summary>
    /// Stops playback with smooth volume decrease (fade-out).
    /// </summary>
    /// <param name="fadeOutDuration">Fade-out duration in seconds.</param>
    void StopWithFade(double fadeOutDuration);

    /// <summary>
    /// Immediately stops sound playback.
    /// </summary>
    void StopImmediate();

    /// <summary>
    /// Sets volume on active playback.
    /// </summary>
    /// <param name="volume">Volume level (0...1).</param>
    void SetVolume(double volume);

    /// <summary>
    /// Gets whether sound is loaded.
    /// </summary>
    bool IsLoaded { get; }

    /// <summary>
    /// Gets whether sound is currently playing.
    /// </summary>
    bool IsPlaying { get; }

}
