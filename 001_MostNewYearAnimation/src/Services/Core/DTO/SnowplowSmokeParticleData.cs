/*
 * Mutable state for one snowplow smoke particle, with the same fields as SmokeParticleData:
 * position, size, life, velocity, growth, spin, turbulence phase and creation time.
 */
using System;

namespace Most.NewYearAnimation.Services.Core.DTO;

/// <summary>
///     铲雪机烟雾粒子数据
/// </summary>
public class SnowplowSmokeParticleData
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
