/*
 * A mutable two-float coordinate; the constructor sets X and Y together.
 */
namespace Most.NewYearAnimation.Services.Core.DTO;

/// <summary>
///     二维坐标
/// </summary>
public struct Vector2
{
    public float X { get; set; }
    public float Y { get; set; }

    public Vector2(float x, float y)
    {
        X = x;
        Y = y;
    }
}
