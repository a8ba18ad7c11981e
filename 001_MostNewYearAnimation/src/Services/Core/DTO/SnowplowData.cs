/*
 * Mutable state for the snowplow: current, target and base position, size, speed, movement
 * progress, travel distance, vibration timing and amplitude, bucket bounds and the snow gathered
 * in the bucket.
 */
using System;
using System.Collections.Generic;
using SkiaSharp;

namespace Most.NewYearAnimation.Services.Core.DTO;

/// <summary>
///     铲雪机数据
/// </summary>
public class SnowplowData
{
    public float X { get; set; }
    public float Y { get; set; }
    public float TargetX { get; set; }
    public float Speed { get; set; }
    public float Width { get; set; }
    public float Height { get; set; }
    public DateTime StartTime { get; set; }
    public float MovementProgress { get; set; }
    public float BaseX { get; set; }
    public float BaseY { get; set; }
    public float TravelDistance { get; set; }
    public float VibrationOffsetX { get; set; }
    public float VibrationOffsetY { get; set; }
    public bool IsVibrating { get; set; }
    public DateTime LastVibrationTime { get; set; }
    public double TimeUntilNextVibration { get; set; }
    public DateTime VibrationStartTime { get; set; }
    public float CurrentVibrationAmplitude { get; set; }
    public float CurrentVibrationFrequency { get; set; }
    public SKRect BucketBounds { get; set; }
    public int SnowCollected { get; set; }
    /// <summary>
    /// Starts empty rather than null; SnowCollected is a separate counter and is not derived from
    /// this list's length.
    /// </summary>
    public List<Vector2> SnowInBucket { get; set; } = new List<Vector2>();
}
