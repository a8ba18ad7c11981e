/*
 * Default launch settings cover timing, physics, sizes, placement, resource locations and flame
 * colours. In the engine, EnableSound gates sound loading and volume, and SoundVolume is both the
 * controller's base and the ascent volume before the fade. FlameColors has no setter and builds a
 * new three-colour array per instance; each colour is opaque because the RGB constructor sets full
 * alpha.
 */
using SkiaSharp;

namespace Most.CosmonauticsDay.Config
{
    public class AnimationConfig
    {
        // Общие настройки
        public double TimeScale { get; set; } = 2.0;
        public bool IsAnimationEnabled { get; set; } = true;
        public bool EnableSound { get; set; } = true;
        public double SoundVolume { get; set; } = 0.6;

        // Пути к ресурсам
        public string RocketImagePath { get; set; } = "pack://application:,,,/Most.CosmonauticsDay;component/Images/rocket.png";
        public string EngineSoundPath { get; set; } = "pack://application:,,,/Most.CosmonauticsDay;component/Audio/rocket_engine.mp3";

        // Тайминги фаз
        public double PreLaunchSmokeDuration { get; set; } = 10.0;
        public double AscentPhaseDuration { get; set; } = 40.0;
        public double VibrationDuration { get; set; } = 1.5;
        public double FlightPhaseDuration { get; set; } = 40.0;

        // Физика
        public float MinAscentSpeed { get; set; } = 50f;
        /// <summary>
        /// The engine's fade divides the remaining distance by this speed, so at 400 the fade
        /// begins 2000 units (5 s × 400) below the off-screen line.
        /// </summary>
        public float MaxAscentSpeed { get; set; } = 400f;
        public float AscentAcceleration { get; set; } = 1.5f;
        public float VibrationAmplitude { get; set; } = 3f;
        public float VibrationFrequency { get; set; } = 25f;

        // Визуал
        public float RocketWidth { get; set; } = 60f;
        public float RocketHeight { get; set; } = 120f;
        public float FlameGradientRadius { get; set; } = 0.8f;
        public float FlameHeightRatio { get; set; } = 0.7f;

        // Расположение
        public float RocketOffsetFromRight { get; set; } = 400f;

        // Цвета пламени
        public SKColor[] FlameColors { get; } = new[]
        {
            new SKColor(100, 180, 255),
            new SKColor(120, 220, 200),
            new SKColor(255, 140, 60)
        };
    }
}
