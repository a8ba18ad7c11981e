using System.Collections.Generic;
using System.Windows.Controls;

namespace Most.VictoryDayAnimation.Services.Animation;

/// <summary>
/// Manages the bulb animation.
/// </summary>
public interface IAnimationService
{
    /// <summary>
    /// Builds the bulb segments for the host panel.
    /// </summary>
    void InitializeSegments(Panel hostPanel);

    /// <summary>
    /// Advances the animation.
    /// </summary>
    void UpdateAnimation(double deltaTime);

    /// <summary>
    /// Gets all animated bulbs.
    /// </summary>
    List<AnimatedBulb> GetAnimatedBulbs();

    /// <summary>
    /// Sets the animation mode.
    /// </summary>
    void SetMode(int mode);

    /// <summary>
    /// Shows or hides the animation.
    /// </summary>
    void SetVisible(bool visible);

    /// <summary>
    /// Gets the current animation state.
    /// </summary>
    AnimationState GetState();
}
