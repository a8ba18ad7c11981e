using System;

namespace Most.VictoryDayAnimation.Services.Core.DTO;

/// <summary>
/// Animation data contract for rendering smoke particles.
/// </summary>
public class SmokeParticleData
{
    public float X { get; set; }
    public float Y { get; set; }
    public float Size { get; set; }
    public float Life { get; set; }
    public float SpeedX { get; set; }
    public float SpeedY { get; set; }
    public float GrowthRate { get; set; }
    public float Rotation { get; set; }
    public float RotationSpeed { get; set; }
    public float TurbulencePhase { get; set; }
    /// <summary>
    /// If this is never assigned, it stays at DateTime.MinValue.
    /// </summary>
    public DateTime CreationTime { get; set; }
}

/// <summary>
/// 2D vector for calculations.
/// </summary>
public struct Vector2
{
    /// <summary>
    /// X coordinate of the vector.
    /// </summary>
    public float X { get; set; }

    /// <summary>
    /// Y coordinate of the vector.
    /// </summary>
    public float Y { get; set; }

    /// <summary>
    /// The implicit parameterless constructor still exists, so default(Vector2) is (0, 0).
    /// </summary>
    public Vector2(float x, float y)
    {
        X = x;
        Y = y;
    }
}

/// <summary>
/// Isolated vehicle movement and smoke state. Supports both leader and follower roles in formation.
/// </summary>
public class VehicleData
{
    // Position animation
    public float X { get; set; }
    public float Y { get; set; }
    public float TargetX { get; set; }
    public float Speed { get; set; }

    // Vehicle dimensions
    public float Width { get; set; }
    public float Height { get; set; }

    // Animation state
    public DateTime StartTime { get; set; }
    public float MovementProgress { get; set; }
    public float BaseX { get; set; }
    public float BaseY { get; set; }
    public float TravelDistance { get; set; }
    public float VibrationOffsetX { get; set; }
    public float VibrationOffsetY { get; set; }

    // Formation-specific flags
    public bool IsLeader { get; set; }
    /// <summary>
    /// HasFlag defaults to false while HasSmoke defaults to true, so a new vehicle smokes but
    /// carries no flag until this is set.
    /// </summary>
    public bool HasFlag { get; set; }

    // Offsets
    public float FlagOffsetX { get; set; }
    /// <summary>
    /// These flag defaults (-40, 80 x 60) differ from the AnimationConfig sizes for the tank (160 x
    /// 100) and the ship (100 x 60). They hold only where nothing assigns them.
    /// </summary>
    public float FlagOffsetY { get; set; } = -40f;
    public float FlagWidth { get; set; } = 80f;
    public float FlagHeight { get; set; } = 60f;
    public float FlagWavePhase { get; set; }

    // Smoke animation state
    public bool HasSmoke { get; set; } = true;
    
    public float RelativeOffsetX { get; set; }
    public float RelativeOffsetY { get; set; }
    /// <summary>
    /// Both indices default to 0, which is the same value the first vehicle in a row or column
    /// gets.
    /// </summary>
    public int RowIndex { get; set; }
    public int ColumnIndex { get; set; }
}
