namespace Most.VictoryDayAnimation.Services.Animation;

/// <summary>
/// Represents the current state of the bulb animation.
/// </summary>
public class AnimationState
{
    /// <summary>
    /// Indicates whether the animation is currently running.
    /// </summary>
    public bool IsRunning { get; set; }

    /// <summary>
    /// Indicates whether the animation is visible.
    /// </summary>
    public bool IsVisible { get; set; }

    /// <summary>
    /// Current animation mode.
    /// </summary>
    public int CurrentMode { get; set; }
}
