using System.Collections.Generic;
using SkiaSharp;

namespace Most.VictoryDayAnimation.Services.Animation;

/// <summary>
/// Represents a segment that contains animated bulbs.
/// </summary>
public class AnimationSegment
{
    /// <summary>
    /// Start point of the segment.
    /// </summary>
    public SKPoint Start { get; set; }

    /// <summary>
    /// End point of the segment.
    /// </summary>
    public SKPoint End { get; set; }

    /// <summary>
    /// Gets the direction flag (true for vertical, false for horizontal).
    /// </summary>
    public bool IsVertical { get; set; }

    /// <summary>
    /// List of animated bulbs in this segment.
    /// </summary>
    public List<AnimatedBulb> Bulbs { get; } = new List<AnimatedBulb>();
}
