/*
 * Settings for the vehicle animation: vehicle type, speed and vertical offset, image and sound
 * resource paths, the automatic call interval, smoke tuning, exhaust offsets, sound levels and a
 * daisy sub-config. Each instance gets its own defaults. The type-taking constructor then
 * overrides only the vertical and exhaust offsets for Tank or Ship.
 */
using System.Collections.Generic;
using SkiaSharp;

namespace Most.WomensDayAnimation.Config
{
    public class AnimationConfig
    {
        public WomensDayVehicleTypeEnum VehicleType = WomensDayVehicleTypeEnum.Tank;

		public double MachineSpeed { get; set; } = 0.4;

        public double MachineVerticalOffset { get; set; } = 39;

        public string TankImagePath { get; set; } = "pack://application:,,,/Most.WomensDayAnimation;component/Images/_tank_.png";
		public string ShipImagePath { get; set; } = "pack://application:,,,/Most.WomensDayAnimation;component/Images/_ship_.png";

		/// <summary>
		/// The engine counts this down between vehicles; a value of 0 or less turns automatic calls
		/// off.
		/// </summary>
		public double VehicleAutoCallIntervalSeconds { get; set; } = 30;

        public DaisyParticleConfig DaisyConfig { get; set; } = new DaisyParticleConfig();

        public bool EnableSmoke { get; set; } = true;
        public double SmokeMaxSize { get; set; } = 350;
        public int SmokeParticlesPerEmission { get; set; } = 1;
        public double SmokeMinSize { get; set; } = 5;
        public double SmokeGrowthRate { get; set; } = 1.2;
        public double SmokeRiseSpeed { get; set; } = 50;
        public double SmokeDriftSpeed { get; set; } = 50;
        public double SmokeOpacity { get; set; } = 1;
        public double SmokeFadeRate { get; set; } = 1;
        public bool EnableSmokeTurbulence { get; set; } = true;
        public double SmokeTurbulenceStrength { get; set; } = 15;

        public double ExhaustOffsetX { get; set; } = 90;
        public double ExhaustOffsetY { get; set; } = 110;

		public bool EnableSound { get; set; } = true;
		public double SoundVolume { get; set; } = 0.5;
		public string TankSoundPath { get; set; } = "pack://application:,,,/Most.WomensDayAnimation;component/Audio/tank_engine.mp3";
		public string ShipSoundPath { get; set; } = "pack://application:,,,/Most.WomensDayAnimation;component/Audio/ship_engine.mp3";

		public double VehicleTypeSoundDurationSeconds { get; set; } = 40;
		public double SoundFadeInPercent { get; set; } = 2;
		public double SoundFadeOutPercent { get; set; } = 5;

		public bool IsAnimationEnabled { get; set; } = true;

		/// <summary>
		/// Every default above is kept, so the result is a Tank with offsets 39, 90 and 110 rather
		/// than the Tank case's 40, 50 and 90.
		/// </summary>
		public AnimationConfig()
        {
        }

        public AnimationConfig(WomensDayVehicleTypeEnum type)
        {
            VehicleType = type;

            // For example, the Ship case gives vertical offset 70 and exhaust offsets 90 and 55. A
            // value outside both cases keeps the defaults but still sets VehicleType.
            switch (type)
            {
                case WomensDayVehicleTypeEnum.Tank:
                    MachineVerticalOffset = 40;
                    ExhaustOffsetX = 50;
                    ExhaustOffsetY = 90;
                    break;
                case WomensDayVehicleTypeEnum.Ship:
				    MachineVerticalOffset = 70;
                    ExhaustOffsetX = 90;
                    ExhaustOffsetY = 55;
                    break;
                default:
                    break;
            }
        }
    }

    /// <summary>
    /// Colors are stored as separate byte channels. The defaults give black outlines, white petals
    /// and a center matching the first option in the list below.
    /// </summary>
    public class DaisyParticleConfig
    {
        public int PetalCount { get; set; } = 8;

        public byte PetalOutlineR { get; set; } = 0;
        public byte PetalOutlineG { get; set; } = 0;
        public byte PetalOutlineB { get; set; } = 0;
        
        public byte PetalR { get; set; } = 255;
        public byte PetalG { get; set; } = 255;
        public byte PetalB { get; set; } = 255;
        
        public byte CenterR { get; set; } = 200;
        public byte CenterG { get; set; } = 220;
        public byte CenterB { get; set; } = 50;

        public bool RandomizeCenterColor { get; set; } = true;
        /// <summary>
        /// Each instance gets a new list, so editing one config's options leaves the others
        /// untouched; entries built from three channels are fully opaque.
        /// </summary>
        public List<SKColor> CenterColorOptions { get; set; } = new List<SKColor>
        {
            new SKColor(200, 220, 50), // 默认黄绿色
            new SKColor(255, 215, 0),  // 金色
            new SKColor(255, 180, 50), // 橙黄色
            new SKColor(0, 120, 255),  // 蓝色
            new SKColor(255, 0, 0),    // 红色
            new SKColor(180, 220, 80)  // 绿黄混合色
        };

        public float CenterSizeRatio { get; set; } = 0.35f;
        public float PetalLengthRatio { get; set; } = 1.0f;
        public float PetalWidthRatio { get; set; } = 0.45f;
    }

	/// <summary>
	/// Only these two values have cases in the typed constructor.
	/// </summary>
	public enum WomensDayVehicleTypeEnum
	{
		Tank,
		Ship
	}
}
