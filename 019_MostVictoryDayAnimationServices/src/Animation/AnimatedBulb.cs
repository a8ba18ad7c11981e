using SkiaSharp;

namespace Most.VictoryDayAnimation.Services.Animation;

/// <summary>
/// Represents a single animated light bulb.
/// </summary>
public class AnimatedBulb
{
    /// <summary>
    /// Bulb position on the structure.
    /// </summary>
    public SKPoint Position { get; set; }

    /// <summary>
    /// Index in the overall bulb array.
    /// </summary>
    public int Index { get; set; }

    /// <summary>
    /// Current brightness level.
    /// </summary>
    public float Brightness { get; set; } = 1.0f;

    /// <summary>
    /// Current glow intensity.
    /// </summary>
    public float GlowIntensity { get; set; } = 1.0f;

    /// <summary>
    /// Target brightness level for smooth transitions.
    /// </summary>
    public float TargetBrightness { get; set; } = 1.0f;

    /// <summary>
    /// Transition speed from current to target brightness.
    /// </summary>
    public float TransitionSpeed { get; set; } = 3.0f;

    /// <summary>
    /// Base color of the bulb.
    /// </summary>
    public SKColor Color { get; set; } = new SKColor(255, 255, 255);

    /// <summary>
    /// Base brightness for the bulb.
    /// </summary>
    public float BaseBrightness { get; set; } = 1.0f;

    /// <summary>
    /// Base glow intensity for the bulb.
    /// </summary>
    public float BaseGlowIntensity { get; set; } = 1.0f;

    /// <summary>
    /// Current brightness for rendering.
    /// </summary>
    public float CurrentBrightness { get; set; } = 1.0f;
}
