using System;
using SkiaSharp;

namespace Most.VictoryDayAnimation.Config;

/// <summary>
/// Defines the type of vehicle for animation.
/// </summary>
public enum VehicleTypeEnum
{
    /// <summary>Tank</summary>
    Tank,
    /// <summary>Ship</summary>
    Ship
}

/// <summary>
/// Animation configuration containing parameters for smoke effects.
/// </summary>
public class AnimationConfig
{
    /// <summary>
    /// Type of vehicle to animate.
    /// </summary>
    public VehicleTypeEnum VehicleType = VehicleTypeEnum.Tank;

    /// <summary>
    /// Deafult vertical offset of the machine from the center of the button height.
    /// </summary>
    public double MachineVerticalOffset { get; set; } = 39;

    /// <summary>
    /// Horizontal speed of main, the leader, vehicle
    /// 1.0 - экран проедет за 1секунду, 0.0 - не будет двигаться
    /// 0.4 - экран проедет за 4 секунды
    /// </summary>
    public double MachineSpeed { get; set; } = 0.4;

    /// <summary>
    /// Path to ship image
    /// </summary>
    public string ShipImagePath { get; set; } = "pack://application:,,,/Most.VictoryDayAnimation;component/Images/_ship_.png";

    /// <summary>
    /// Path to ship follower image
    /// </summary>
    public string ShipFollowerImagePath { get; set; } = "pack://application:,,,/Most.VictoryDayAnimation;component/Images/_ship_follower_.png";

    /// <summary>
    /// Path to tank image
    /// </summary>
    public string TankImagePath { get; set; } = "pack://application:,,,/Most.VictoryDayAnimation;component/Images/_tank_.png";

    /// <summary>
    /// Path to tank follower image
    /// </summary>
    public string TankFollowerImagePath { get; set; } = "pack://application:,,,/Most.VictoryDayAnimation;component/Images/_tank_f.png";

    /// <summary>
    /// Leader (main) vehicle width
    /// </summary>
    public double LeaderWidth { get; set; } = 440;

    /// <summary>
    /// Leader (main) vehicle height
    /// </summary>
    public double LeaderHeight { get; set; } = 300;

    /// <summary>
    /// Follower vehicle width
    /// </summary>
    public double FollowerWidth { get; set; } = 220;

    /// <summary>
    /// Follower vehicle height
    /// </summary>
    public double FollowerHeight { get; set; } = 105;

    /// <summary>
    /// Ship leader width
    /// </summary>
    public double ShipLeaderWidth { get; set; } = 600;

    /// <summary>
    /// Ship leader height
    /// </summary>
    public double ShipLeaderHeight { get; set; } = 150;

    /// <summary>
    /// Gets or sets the interval in seconds for automatic vehicle calling.
    /// Next vehicle will be called after current vehicle completion + this interval.
    /// Set to 0 to disable automatic calls.
    /// </summary>
    public double VehicleAutoCallIntervalSeconds { get; set; } = 30;

    /// <summary>
    /// Gets or sets whether smoke animation effects are enabled.
    /// </summary>
    public bool EnableSmoke { get; set; } = true;

    /// <summary>
    /// Gets or sets the maximum size of the smoke particle after full growth.
    /// </summary>
    public double SmokeMaxSize { get; set; } = 350;

    /// <summary>
    /// Number of smoke particles emitted per emission cycle.
    /// </summary>
    public int SmokeParticlesPerEmission { get; set; } = 2;

    /// <summary>
    /// Initial particle size at emission start.
    /// </summary>
    public double SmokeMinSize { get; set; } = 5;

    /// <summary>
    /// Gets or sets the smoke particle size growth rate per second (logarithmic).
    /// </summary>
    public double SmokeGrowthRate { get; set; } = 1.2;

    /// <summary>
    /// Speed of upward movement of smoke particles (px/sec).
    /// </summary>
    public double SmokeRiseSpeed { get; set; } = 50;

    /// <summary>
    /// Speed of horizontal drift of smoke particles (px/sec), negative means left.
    /// </summary>
    public double SmokeDriftSpeed { get; set; } = 50;

    /// <summary>
    /// Initial alpha transparency of a smoke particle.
    /// </summary>
    public double SmokeOpacity { get; set; } = 0.8;

    /// <summary>
    /// Gets or sets the opacity reduction rate per second.
    /// </summary>
    public double SmokeFadeRate { get; set; } = 1.0;

    /// <summary>
    /// Gets or sets whether smoke turbulence effects are enabled.
    /// </summary>
    public bool EnableSmokeTurbulence { get; set; } = true;

    /// <summary>
    /// Gets or sets the turbulence strength in degrees per second.
    /// </summary>
    public double SmokeTurbulenceStrength { get; set; } = 15;


    /// <summary>
    /// Horizontal offset of the smoke origin point relative to the center of the button
    /// By Default,  X = 100
    /// A negative value will be to the left
    /// </summary>
    public double ExhaustOffsetX { get; set; } = 100;

    /// <summary>
    /// Vertical offset of the smoke origin point relative to the center of the button 
    /// By Default, to example, Y = 200
    /// A negative value will be down
    /// </summary>
    public double ExhaustOffsetY { get; set; } = 200;

    /// <summary>
    /// Gets or sets the horizontal offset for follower smoke origin.
    /// </summary>
    public double FollowerExhaustOffsetX { get; set; } = 50;

    /// <summary>
    /// Gets or sets the vertical offset for follower smoke origin.
    /// </summary>
    public double FollowerExhaustOffsetY { get; set; } = 60;

    /// <summary>
    /// Gets or sets the horizontal offset for ship smoke origin.
    /// </summary>
    public double ShipExhaustOffsetX { get; set; } = 350;

    /// <summary>
    /// Gets or sets the vertical offset for ship smoke origin.
    /// </summary>
    public double ShipExhaustOffsetY { get; set; } = 55;

    /// <summary>
    /// Flag offset X for tank (horizontal, pixels, from tank anchor point Bottom middle).
    /// </summary>
    public double TankFlagOffsetX { get; set; } = -215;
    
    /// <summary>
    /// Flag offset Y for tank (vertical, pixels, from tank anchor point Bottom middle).
    /// Negative value moves up.
    /// </summary>
    public double TankFlagOffsetY { get; set; } = 34;

    /// <summary>
    /// Flag width for tank (pixels).
    /// </summary>
    public double TankFlagWidth { get; set; } = 160;

    /// <summary>
    /// Flag height for tank (pixels).
    /// </summary>
    public double TankFlagHeight { get; set; } = 100;

    /// <summary>
    /// Flag offset X for ship (horizontal, pixels, from ship anchor point Bottom middle)
    /// </summary>
    public double ShipFlagOffsetX { get; set; } = 193;

    /// <summary>
    /// Flag offset Y for ship (vertical, pixels, from ship anchor point Bottom middle).
    /// Negative value moves up.
    /// </summary>
    public double ShipFlagOffsetY { get; set; } = 0;

    /// <summary>
    /// Flag width for ship (pixels).
    /// </summary>
    public double ShipFlagWidth { get; set; } = 100;

    /// <summary>
    /// Flag height for ship (pixels).
    /// </summary>
    public double ShipFlagHeight { get; set; } = 60;

    // ==================== Audio Configuration ====================

    /// <summary>
    /// Gets or sets whether audio playback is enabled.
    /// </summary>
    public bool EnableSound { get; set; } = true;

    /// <summary>
    /// Gets or sets the sound volume (0.0 to 1.0).
    /// </summary>
    public double SoundVolume { get; set; } = 0.5;

    /// <summary>
    /// Gets or sets the file path to tank engine sound.
    /// </summary>
    public string TankSoundPath { get; set; } = "pack://application:,,,/Most.VictoryDayAnimation;component/Audio/tank_engine.mp3";

    /// <summary>
    /// Gets or sets the file path to ship engine sound.
    /// </summary>
    public string ShipSoundPath { get; set; } = "pack://application:,,,/Most.VictoryDayAnimation;component/Audio/ship_engine.mp3";

    /// <summary>
    /// Gets or sets how many seconds of audio to play for each vehicle type.
    /// Then stop with fade out.
    /// </summary>
    public double VehicleTypeSoundDurationSeconds { get; set; } = 40;

    /// <summary>
    /// Gets or sets the fade out duration in seconds when stopping a sound.
    /// Volume decreases gradually from current level to 0.
    /// </summary>
    public double SoundFadeOutPercent { get; set; } = 5;

    /// <summary>
    /// Animation status in the configuration.
    /// </summary>
    public bool IsAnimationEnabled { get; set; } = true;

    /// <summary>
    /// Vertical offset of the animation above the button (in pixels).
    /// </summary>
    public double VerticalOffset { get; set; } = 120;

    /// <summary>
    /// Flag to show vehicles in formation (convoy) or individually.
    /// If true, only animates the leader vehicle with follower vehicle behind; followers get their own smoke.
    /// If false, all vehicles animate independently with their own smoke.
    /// </summary>
    public bool UseFormation { get; set; } = true;

    /// <summary>
    /// The parameterless constructor keeps every initializer: Tank, vertical offset 39, exhaust
    /// offsets 100 and 200. VehicleAutoCallIntervalSeconds 30 is used by AnimationEngine as a
    /// countdown that starts only while no vehicle is running. Zero or a negative value turns
    /// automatic vehicles off.
    /// </summary>
    public AnimationConfig()
    {
    }

    /// <summary>
    /// This constructor overrides only MachineVerticalOffset, ExhaustOffsetX and ExhaustOffsetY.
    /// Every other value keeps its initializer whatever the type, including sizes, flag offsets,
    /// sound paths and the separate ShipExhaustOffsetX 350 and ShipExhaustOffsetY 55.
    /// </summary>
    public AnimationConfig(VehicleTypeEnum type) 
    {
        // VehicleType is a public field rather than a property, so it can still be changed after
        // construction without the offsets below following it.
        this.VehicleType = type;

        // An enum value other than Tank or Ship sets the type but keeps the default offsets 39,
        // 100 and 200.
        if (type == VehicleTypeEnum.Tank)
        {
            // Tank values replace the defaults: vertical offset 39 becomes 40, and exhaust 100 and
            // 200 become 50 and 90.
            MachineVerticalOffset = 40;
            ExhaustOffsetX = 50;
            ExhaustOffsetY = 90;
        }
        else if (type == VehicleTypeEnum.Ship)
        {
            // Ship values replace the defaults: vertical offset becomes 70, and exhaust becomes 90
            // and 55.
            MachineVerticalOffset = 70;
            ExhaustOffsetX = 90;
            ExhaustOffsetY = 55;
        }
    }
}
