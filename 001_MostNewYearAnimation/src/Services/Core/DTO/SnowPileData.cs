/*
 * Mutable description of one snow pile: center and base position, height, snow count, seeds and
 * shape parameters, plus contour points and per-flake vertical offsets.
 */
using System.Collections.Generic;

namespace Most.NewYearAnimation.Services.Core.DTO;

/// <summary>
///     积雪堆数据
/// </summary>
public class SnowPileData
{
    public double CenterX { get; set; }
    public double BaseY { get; set; }
    public float Height { get; set; }
    public int SnowCount { get; set; }
    public int RandomSeed { get; set; }
    public double ShapeSeed { get; set; }
    public double PeakOffset { get; set; }
    public double Roughness { get; set; }
    public double Smoothness { get; set; }
    public List<Vector2> ContourPoints { get; set; } = new List<Vector2>();
    public List<float> SnowflakeOffsetsY { get; set; } = new List<float>();
    /// <summary>
    /// Defaults to two thirds, about 0.667, for every new pile.
    /// </summary>
    public double MaxHeightRatio { get; set; } = 2.0 / 3.0;
}
