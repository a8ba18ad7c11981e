/*
 * Mutable state for one falling snowflake: position and starting X, size, fall and spin speeds,
 * opacity, a numeric type, creation time and sway parameters.
 */
using System;

namespace Most.NewYearAnimation.Services.Core.DTO;

/// <summary>
///     雪花数据
/// </summary>
public class SnowflakeData
{
    public float X { get; set; }
    public float Y { get; set; }
    public float InitialX { get; set; }
    public float Size { get; set; }
    public float FallSpeed { get; set; }
    public float Rotation { get; set; }
    public float RotationSpeed { get; set; }
    public float Opacity { get; set; }
    public int Type { get; set; }
    public DateTime CreationTime { get; set; }
    public float SwayPhase { get; set; }
    public float SwayAmplitude { get; set; }
    public float SwayFrequency { get; set; }
    /// <summary>
    /// Begins at 1.0 for a new flake unless a caller assigns a lower value.
    /// </summary>
    public float StartProgress { get; set; } = 1.0f;
}
