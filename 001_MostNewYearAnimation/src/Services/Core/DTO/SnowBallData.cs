/*
 * Mutable state for one snowball: current, target and full radius, current and target position,
 * movement bounds, start position, spin speeds, an offset from the bucket, a creation progress
 * value and a list of surface points, held as plain properties with no logic.
 */
using System.Collections.Generic;

namespace Most.NewYearAnimation.Services.Core.DTO;

/// <summary>
///     雪球数据
/// </summary>
public class SnowBallData
{
    public float Radius { get; set; }
    public float CurrentRadius { get; set; }
    public Vector2 Position { get; set; }
    public Vector2 TargetPosition { get; set; }
    public float Rotation { get; set; }
    public int SnowFlakeCount { get; set; }
    public float MinX { get; set; }
    public float MaxX { get; set; }
    public float MinY { get; set; }
    public float MaxY { get; set; }
    public float StartPositionX { get; set; }
    public float StartPositionY { get; set; }
    public float TargetRadius { get; set; }
    public float RotationSpeed { get; set; }
    public float BaseRotationSpeed { get; set; }
    public Vector2 OffsetFromBucket { get; set; }
    public float CreationProgress { get; set; }
    public float CurrentRotationSpeed { get; set; }
    /// <summary>
    /// Starts as an empty list rather than null, so a fresh instance can be enumerated at once.
    /// </summary>
    public List<Vector2> SurfacePoints { get; set; } = new List<Vector2>();
}
