/*
 * Plain data types for animated light strings: an enum names three bulb animation modes, a segment
 * holds its bulbs with start and end points and an orientation flag, and each bulb carries base,
 * current and target brightness and glow values plus a phase offset, position and color.
 */
using System.Collections.Generic;
using SkiaSharp;

namespace Most.NewYearAnimation.Services.Animation;

/// <summary>
///     灯泡动画类型
/// </summary>
public enum BulbAnimationType
{
    Blink,
    Breathe,
    Rotate
}

/// <summary>
///     灯带动画段数据
/// </summary>
public class AnimationSegment
{
    public List<AnimatedBulb> Bulbs { get; } = new();
    public SKPoint Start { get; set; }
    public SKPoint End { get; set; }
    public bool IsVertical { get; set; }
}

/// <summary>
///     带动画状态的灯泡数据
/// </summary>
public class AnimatedBulb
{
    public float BaseBrightness { get; set; } = 1.0f;
    public float BaseGlowIntensity { get; set; } = 1.0f;
    public float CurrentBrightness { get; set; } = 1.0f;
    public BulbType Type { get; set; }
    public float PhaseOffset { get; set; }
    public float GlowIntensity { get; set; }
    public float TargetIntensity { get; set; }
    public int Index { get; set; }

    /// <summary>
    /// Parity of Index, e.g. 4 gives true and 7 false; a negative odd index such as -1 gives -1 % 2
    /// == -1, so also false.
    /// </summary>
    public bool IsEven => Index % 2 == 0;
    /// <summary>
    /// Starts at 3.0 for every new bulb unless a caller sets another value.
    /// </summary>
    public float TransitionSpeed { get; set; } = 3.0f;
    public SKPoint Position { get; set; }
    public SKColor Color { get; set; }
}
