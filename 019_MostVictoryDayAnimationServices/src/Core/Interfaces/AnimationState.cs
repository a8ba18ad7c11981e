using System.Collections.Generic;
using Most.VictoryDayAnimation.Services.Core.DTO;

namespace Most.VictoryDayAnimation.Services.Core.Interfaces;

/// <summary>
/// Animation state data: vehicles, smoke particles.
/// </summary>
public class AnimationState
{
    /// <summary>
    /// Gets or sets all vehicles in the formation (single or convoy).
    /// </summary>
    public IReadOnlyList<VehicleData> Vehicles { get; set; }

    /// <summary>
    /// Gets or sets all smoke particles for rendering.
    /// </summary>
    public IReadOnlyList<SmokeParticleData> SmokeParticles { get; set; }

    /// <summary>
    /// Gets or sets whether the animation is currently playing.
    /// </summary>
    public bool IsVehicleRunning { get; set; }
}
