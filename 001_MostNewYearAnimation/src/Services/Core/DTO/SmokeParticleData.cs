/*
 * Mutable state for one smoke particle: position, size, remaining life, velocity, growth rate,
 * spin, a turbulence phase and the moment it was created.
 */
using System;

namespace Most.NewYearAnimation.Services.Core.DTO;

/// <summary>
///     烟雾粒子数据
/// </summary>
public class SmokeParticleData
{
    public float X { get; set; }
    public float Y { get; set; }
    public float Size { get; set; }
    public float Life { get; set; }
    public float SpeedX { get; set; }
    public float SpeedY { get; set; }
    public float GrowthRate { get; set; }
    public float Rotation { get; set; }
    public float RotationSpeed { get; set; }
    public float TurbulencePhase { get; set; }
    public DateTime CreationTime { get; set; }
}
