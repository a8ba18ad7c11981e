using System;

namespace Most.VictoryDayAnimation.Services.Core.Interfaces;

/// <summary>
/// Interface for managing sound volume based on window visibility.
/// </summary>
public interface IVolumeController
{
    /// <summary>
    /// Gets the current effective volume (0-1), considering window visibility.
    /// </summary>
    double GetEffectiveVolume();

    /// <summary>
    /// Updates window visibility state.
    /// </summary>
    void SetWindowVisibility(bool isVisible);

    /// <summary>
    /// Sets base volume (0-1).
    /// </summary>
    void SetBaseVolume(double baseVolume);

    /// <summary>
    /// Event notifying about effective volume changes.
    /// </summary>
    event Action<double>? EffectiveVolumeChanged;
}
