using System.Windows.Media;
using Most.NewYearAnimation.Config;

namespace Most.NewYearAnimation.Config
{
    /// <summary>
    /// Конфигурация анимации снегопада и снегохода (RU: настройки снега/снегоуборщика; EN: snow animation/snowplow settings)
    /// </summary>
    public class SnowAnimationConfig
    {
        /// <summary>
        /// Тип снегоуборочной техники (RU: тип техники; EN: plow type)
        /// </summary>

        public SnowPlowVehicleType SnowPlowVehicle;
        /// <summary>
        /// Интенсивность снегопада (RU: снежинок/сек; EN: snowflakes per second)
        /// </summary>
        public int SnowflakesPerSecond { get; set; } = 10;

        /// <summary>
        /// Скорость падения (RU: базовая скорость; EN: base fall speed)
        /// </summary>
        public double FallSpeed { get; set; } = 1.0;

        /// <summary>
        /// Базовый размер снежинки (RU: диаметр; EN: base flake size)
        /// </summary>
        public double SnowflakeBaseSize { get; set; } = 8;

        /// <summary>
        /// Максимум снежинок в сугробе (RU; EN: max flakes in pile)
        /// </summary>
        public int MaxSnowInPile { get; set; } = 300;

        /// <summary>
        /// Длительность плавного старта снега (RU: сек; EN: ramp time)
        /// </summary>
        public float SnowStartDurationSeconds { get; set; } = 0.05f;

        /// <summary>
        /// Смещение спавна сверху (RU: px; EN: spawn offset)
        /// </summary>
        public double SnowSpawnTopOffset { get; set; } = -60;

        /// <summary>
        /// Амплитуда горизонтального покачивания (RU; EN: sway amplitude)
        /// </summary>
        public double SwayAmplitude { get; set; } = 25;

        /// <summary>
        /// Частота покачивания (RU: Гц; EN: frequency)
        /// </summary>
        public double SwayFrequency { get; set; } = 4.0;

        /// <summary>
        /// Эффект покачивания (RU: включить; EN: enable sway)
        /// </summary>
        public bool EnableSwayMotion { get; set; } = true;

        /// <summary>
        /// Скорость накопления снега (RU: px/кадр; EN: accumulation rate)
        /// </summary>
        public double SnowAccumulationRate { get; set; } = 0.8;

        /// <summary>
        /// Макс. высота сугроба (RU: снежинок; EN: max pile height)
        /// </summary>
        public int MaxSnowPileHeightInFlakes { get; set; } = 300;

        /// <summary>
        /// Высота следа снегохода (RU: px; EN: plow line height)
        /// </summary>
        public double SnowAccumulationLineHeight { get; set; } = 2.0;

        /// <summary>
        /// Интервал сугробов (RU: px; null=авто; EN: pile spacing)
        /// </summary>
        public double? SnowPileSpacing { get; set; } = 20;

        /// <summary>
        /// Рост высоты сугроба (RU: множитель; EN: height step)
        /// </summary>
        public double SnowPileHeightStep { get; set; } = 2.5;

        /// <summary>
        /// Показывать обводку (RU; EN: enable outline)
        /// </summary>
        public bool EnableSnowBallOutline { get; set; } = true;

        /// <summary>
        /// Цвет обводки (RU; EN: outline color)
        /// </summary>
        public Color SnowBallOutlineColor { get; set; } = Colors.LightSteelBlue;

        /// <summary>
        /// Толщина обводки (RU: px; EN: outline thickness)
        /// </summary>
        public double SnowBallOutlineThickness { get; set; } = 3.0;

        /// <summary>
        /// Размытие обводки (RU: sigma; EN: outline blur)
        /// </summary>
        public double SnowBallOutlineBlurSigma { get; set; } = 2.1;

        /// <summary>
        /// Заливать снежок (RU; EN: enable fill)
        /// </summary>
        public bool EnableSnowBallFill { get; set; } = true;

        /// <summary>
        /// Цвет заливки (RU; EN: fill color)
        /// </summary>
        public Color SnowBallFillColor { get; set; } = Colors.White;

        /// <summary>
        /// Прозрачность заливки (RU: 0..1; EN: fill alpha)
        /// </summary>
        public double SnowBallFillAlpha { get; set; } = 1.0;

        /// <summary>
        /// Размытие заливки (RU: sigma; EN: fill blur)
        /// </summary>
        public double SnowBallFillBlurSigma { get; set; } = 0.2;

        /// <summary>
        /// Смещение базового радиуса (RU: множитель; EN: radius offset)
        /// </summary>
        public double SnowBallBaseRadiusOffset { get; set; } = -0.5;

        /// <summary>
        /// Амплитуда неровностей (RU: px; EN: roughness amplitude)
        /// </summary>
        public double SnowBallSurfaceRoughnessAmplitude { get; set; } = 4.0;

        /// <summary>
        /// Детализация контура (RU: шагов; EN: surface detail)
        /// </summary>
        public int SnowBallSurfaceDetail { get; set; } = 48;

        /// <summary>
        /// Количество бугров (RU; EN: surface roughness)
        /// </summary>
        public double SnowBallSurfaceRoughness { get; set; } = 8.9;

        /// <summary>
        /// Бугристый контур (RU: вкл/выкл; EN: lumpy outline)
        /// </summary>
        public bool SnowBallEnableLumpyOutline { get; set; } = true;

        /// <summary>
        /// Степень округлости (RU: множитель; EN: lumpiness)
        /// </summary>
        public float SnowBallChunkiness { get; set; } = 0.3f;

        /// <summary>
        /// Скорость снегохода (RU: px/сек; EN: speed)
        /// </summary>
        public double MachineSpeed { get; set; } = 0.4;

        /// <summary>
        /// Вертикальное смещение (RU: px; EN: vertical offset)
        /// </summary>
        public double MachineVerticalOffset { get; set; } = 39;

        /// <summary>
        /// Путь к изображению танка (RU: pack://; EN: tank image path)
        /// </summary>
        public string TankImagePath { get; set; } = "pack://application:,,,/Most.NewYearAnimation;component/Images/_tank_.png";

        /// <summary>
        /// Путь к изображению корабля (RU: pack://; EN: ship image path)
        /// </summary>
        public string ShipImagePath { get; set; } = "pack://application:,,,/Most.NewYearAnimation;component/Images/ship.png";

        /// <summary>
        /// Максимум снежинок в ковше (RU; EN: bucket capacity)
        /// </summary>
        public int SnowBucketMaxFlakes { get; set; } = 100;

        /// <summary>
        /// Сбор снега ковшом (RU: включить; EN: enable collection)
        /// </summary>
        public bool EnableSnowCollection { get; set; } = true;

        /// <summary>
        /// Вместимость ковша (RU; EN: capacity)
        /// </summary>
        public int SnowBucketCapacity { get; set; } = 150;

        /// <summary>
        /// Скорость сбора (RU; EN: collection rate)
        /// </summary>
        public double SnowCollectionRate { get; set; } = 1.8;

        /// <summary>
        /// Ширина ковша (RU: px; EN: width)
        /// </summary>
        public double SnowBucketWidth { get; set; } = 120;

        /// <summary>
        /// Высота ковша (RU: px; EN: height)
        /// </summary>
        public double SnowBucketHeight { get; set; } = 80;

        /// <summary>
        /// Смещение ковша X (RU: px; EN: offset X)
        /// </summary>
        public double SnowBucketOffsetX { get; set; } = 160;

        /// <summary>
        /// Смещение ковша Y (RU: px; EN: offset Y)
        /// </summary>
        public double SnowBucketOffsetY { get; set; } = 75;

        /// <summary>
        /// Облако частиц у ковша (RU; EN: particle cloud)
        /// </summary>
        public bool EnableSnowParticleCloud { get; set; } = true;

        /// <summary>
        /// Диаметр облака (RU: px; EN: cloud diameter)
        /// </summary>
        public double SnowParticleCloudDiameter { get; set; } = 40;

        /// <summary>
        /// Смещение облака X (RU: множитель; EN: cloud offset X)
        /// </summary>
        public double SnowParticleCloudOffsetX { get; set; } = 0.5;

        /// <summary>
        /// Смещение облака Y (RU: множитель; EN: cloud offset Y)
        /// </summary>
        public double SnowParticleCloudOffsetY { get; set; } = -0.3;

        /// <summary>
        /// Количество частиц (RU; EN: particle count)
        /// </summary>
        public int SnowParticleCloudCount { get; set; } = 15;

        /// <summary>
        /// Прозрачность частиц (RU: 0..1; EN: opacity)
        /// </summary>
        public double SnowParticleCloudOpacity { get; set; } = 0.6;

        /// <summary>
        /// Скорость движения частиц (RU; EN: movement speed)
        /// </summary>
        public double SnowParticleCloudMovementSpeed { get; set; } = 0.5;

        /// <summary>
        /// Форма ковша (RU; EN: bucket shape)
        /// </summary>
        public BucketShape SnowBucketShape { get; set; } = BucketShape.Trapezoid;

        /// <summary>
        /// Цвет снега в ковше (RU; EN: snow color)
        /// </summary>
        public Color SnowInBucketColor { get; set; } = Colors.White;

        /// <summary>
        /// Прозрачность снега в ковше (RU: 0..1; EN: opacity)
        /// </summary>
        public double SnowInBucketOpacity { get; set; } = 0.9;

        /// <summary>
        /// Частицы снега в ковше (RU; EN: particles in bucket)
        /// </summary>
        public bool EnableSnowParticlesInBucket { get; set; } = true;

        /// <summary>
        /// Макс. частиц в ковше (RU; EN: max particles)
        /// </summary>
        public int MaxSnowParticlesInBucket { get; set; } = 30;

        /// <summary>
        /// Амплитуда вибрации (RU: px; EN: vibration amplitude)
        /// </summary>
        public double MachineVibrationAmplitude { get; set; } = 0.9;

        /// <summary>
        /// Частота вибрации (RU: Гц; EN: vibration frequency)
        /// </summary>
        public double MachineVibrationFrequency { get; set; } = 4.0;

        /// <summary>
        /// Длительность вибрации (RU: сек; EN: vibration duration)
        /// </summary>
        public double MachineVibrationDuration { get; set; } = 0.5;

        /// <summary>
        /// Минимальный интервал вибрации (RU: сек; EN: interval min)
        /// </summary>
        public double VibrationIntervalMin { get; set; } = 0.4;

        /// <summary>
        /// Максимальный интервал вибрации (RU: сек; EN: interval max)
        /// </summary>
        public double VibrationIntervalMax { get; set; } = 0.4;

        /// <summary>
        /// Тип вибрации (RU; EN: vibration type)
        /// </summary>
        public VibrationType MachineVibrationType { get; set; } = VibrationType.Earthquake;

        /// <summary>
        /// Интенсивность при минимальной скорости (RU: множитель; EN: intensity at min speed)
        /// </summary>
        public double VibrationIntensityAtMinSpeed { get; set; } = 0.7;

        /// <summary>
        /// Интенсивность при максимальной скорости (RU: множитель; EN: intensity at max speed)
        /// </summary>
        public double VibrationIntensityAtMaxSpeed { get; set; } = 0.7;

        /// <summary>
        /// Дым (RU: включить; EN: enable smoke)
        /// </summary>
        public bool EnableSmoke { get; set; } = true;

        /// <summary>
        /// Интервал дыма (RU: мс; EN: interval)
        /// </summary>
        public double SmokeIntervalMs { get; set; } = 300;

        /// <summary>
        /// Жизнь частицы дыма (RU: сек; EN: lifespan)
        /// </summary>
        public double SmokeLifespanSeconds { get; set; } = 3;

        /// <summary>
        /// Максимальный размер дыма (RU: px; EN: max size)
        /// </summary>
        public double SmokeMaxSize { get; set; } = 350;

        /// <summary>
        /// Цвет дыма (RU; EN: smoke color)
        /// </summary>
        public Color SmokeColor { get; set; } = Colors.Black;

        /// <summary>
        /// Частиц за эмиссию (RU: шт; EN: per emission)
        /// </summary>
        public int SmokeParticlesPerEmission { get; set; } = 2;

        /// <summary>
        /// Минимальный размер дыма (RU: px; EN: min size)
        /// </summary>
        public double SmokeMinSize { get; set; } = 5;

        /// <summary>
        /// Скорость роста дыма (RU: px/сек; EN: growth rate)
        /// </summary>
        public double SmokeGrowthRate { get; set; } = 1.2;

        /// <summary>
        /// Скорость подъёма дыма (RU: px/сек; EN: rise speed)
        /// </summary>
        public double SmokeRiseSpeed { get; set; } = 50;

        /// <summary>
        /// Скорость сноса дыма (RU: px/сек; EN: drift speed)
        /// </summary>
        public double SmokeDriftSpeed { get; set; } = 50;

        /// <summary>
        /// Прозрачность дыма (RU: 0..1; EN: opacity)
        /// </summary>
        public double SmokeOpacity { get; set; } = 0.8;

        /// <summary>
        /// Скорость исчезновения дыма (RU: сек✕1; EN: fade rate)
        /// </summary>
        public double SmokeFadeRate { get; set; } = 1;

        /// <summary>
        /// Турбулентность дыма (RU: вкл; EN: turbulence)
        /// </summary>
        public bool EnableSmokeTurbulence { get; set; } = true;

        /// <summary>
        /// Сила турбулентности дыма (RU: px; EN: turbulence strength)
        /// </summary>
        public double SmokeTurbulenceStrength { get; set; } = 15;

        /// <summary>
        /// Смещение источника дыма X (RU: px; EN: exhaust offset X)
        /// </summary>
        public double ExhaustOffsetX { get; set; } = 90;

        /// <summary>
        /// Смещение источника дыма Y (RU: px; EN: exhaust offset Y)
        /// </summary>
        public double ExhaustOffsetY { get; set; } = 110;

        /// <summary>
        /// Звук проезда (RU: вкл; EN: enable sound)
        /// </summary>
        public bool EnableSound { get; set; } = true;

        /// <summary>
        /// Громкость звука (RU: 0..1; EN: volume)
        /// </summary>
        public double SoundVolume { get; set; } = 0.5;

        /// <summary>
        /// Плавность появления звука (RU: сек; EN: fade-in)
        /// </summary>
        public double SoundFadeInDuration { get; set; } = 2.0;

        /// <summary>
        /// Плавность исчезновения звука (RU: сек; EN: fade-out)
        /// </summary>
        public double SoundFadeOutDuration { get; set; } = 4.0;

        /// <summary>
        /// Задержка появления снегохода (RU: сек, отрицательное=моментально; EN: delay)
        /// </summary>
        public double SnowplowAppearanceDelaySeconds { get; set; } = -8;

        /// <summary>
        /// Путь к звуку танка (RU: pack://;EN: tank sound path)
        /// </summary>
        public string TankSoundPath { get; set; } = "pack://application:,,,/Most.NewYearAnimation;component/Audio/snowplowTank.mp3";

        /// <summary>
        /// Путь к звуку корабля (RU: pack://; EN: ship sound path)
        /// </summary>
        public string ShipSoundPath { get; set; } = "pack://application:,,,/Most.NewYearAnimation;component/Audio/steamship-whistle.mp3";

        /// <summary>
        /// Длительность звучания (RU: сек; EN: sound duration)
        /// </summary>
        public double SnowplowSoundDurationSeconds { get; set; } = 40;

        /// <summary>
        /// Плавность появления (RU: %; EN: fade-in)
        /// </summary>
        public double SoundFadeInPercent { get; set; } = 2;

        /// <summary>
        /// Плавность исчезновения (RU: %; EN: fade-out)
        /// </summary>
        public double SoundFadeOutPercent { get; set; } = 5;

        /// <summary>
        /// Синхронизировать звук с движением (RU; EN: auto-sync with motion)
        /// </summary>
        public bool AutoAdjustSoundToMachineTravel { get; set; } = true;

        /// <summary>
        /// Снег включён (RU: true/false; EN: snow enabled)
        /// </summary>
        public bool IsSnowEnabled { get; set; } = true;

        /// <summary>
        /// Порог авто-вызова (RU: снежинок; EN: snow threshold)
        /// </summary>
        public double AutoCallMachineThreshold { get; set; } = 280;

        /// <summary>
        /// Шар-дворник включён (RU; EN: ball enabled)
        /// </summary>
        public bool EnableSnowBall { get; set; } = true;

        /// <summary>
        /// Базовый радиус шара (RU: px; EN: base radius)
        /// </summary>
        public double SnowBallBaseRadius { get; set; } = 3000;

        /// <summary>
        /// Увеличение радиуса (RU: множитель; EN: growth factor)
        /// </summary>
        public double SnowBallGrowthRate { get; set; } = 0.04f;

        /// <summary>
        /// Скорость вращения (RU: °/сек; EN: rotation speed)
        /// </summary>
        public double SnowBallRotationSpeed { get; set; } = 85;

        /// <summary>
        /// Начальная позиция X (RU: множитель; EN: start position X)
        /// </summary>
        public double SnowBallStartPositionX { get; set; } = -2.5;

        /// <summary>
        /// Начальная позиция Y (RU: множитель; EN: start position Y)
        /// </summary>
        public double SnowBallStartPositionY { get; set; } = 0.9;

        /// <summary>
        /// Размытие шара (RU: px; EN: blur)
        /// </summary>
        public double SnowBallBlurAmount { get; set; } = 1.1;

        /// <summary>
        /// Цвет шара (RU; EN: color)
        /// </summary>
        public Color SnowBallColor { get; set; } = Colors.White;

        /// <summary>
        /// Прозрачность (RU: 0..1; EN: opacity)
        /// </summary>
        public double SnowBallOpacity { get; set; } = 1;

        /// <summary>
        /// Начальный радиус (RU: px; EN: initial radius)
        /// </summary>
        public double SnowBallInitialRadius { get; set; } = 20;

        /// <summary>
        /// Смещение X (RU: px; EN: offset X)
        /// </summary>
        public double SnowBallOffsetX { get; set; } = -12;

        /// <summary>
        /// Привязать к левому краю (RU; EN: attach to left edge)
        /// </summary>
        public bool SnowBallAttachToLeftEdge { get; set; } = true;

        /// <summary>
        /// Замедление вращения (RU: множитель; EN: rotation slowdown)
        /// </summary>
        public double SnowBallRotationSlowdownFactor { get; set; } = 0.01f;

        /// <summary>
        /// Конструктор
        /// </summary>
        public SnowAnimationConfig()
        {
        }

        /// <summary>
        /// Конструктор
        /// </summary>
        public SnowAnimationConfig(SnowPlowVehicleType type)
        {
            // The vehicle type is stored before the switch, so a value outside the enum is still
            // recorded, and in that case every offset keeps its initializer default.
            SnowPlowVehicle = type;

            // Property initializers run before this body, so these assignments replace the
            // defaults of 39 for the vertical offset and 90 and 110 for the exhaust offsets. A
            // config from the parameterless constructor reports Tank, because Tank is the zero
            // value of the enum, but it keeps 39, 90 and 110 rather than the Tank values below.
            switch (type)
            {
                // For Tank the exhaust offsets become 50 and 90, which is 40 and 20 less than the
                // initializer values of 90 and 110.
                case SnowPlowVehicleType.Tank:
                    // Both vehicles set the same vertical offset of 40, so the type only changes
                    // where the smoke starts.
                    MachineVerticalOffset = 40;
                    ExhaustOffsetX = 50;
                    ExhaustOffsetY = 90;
                    break;

                // For Ship the exhaust offsets become 60 and 35, so smoke starts 55 px higher than
                // for Tank (35 against 90) and 10 px further along X.
                case SnowPlowVehicleType.Ship:
                    // Keep this equal to the Tank value unless the ship image needs its own
                    // baseline.
                    MachineVerticalOffset = 40;
                    ExhaustOffsetX = 60;
                    ExhaustOffsetY = 35;
                    // A type with no case here, including any member added to SnowPlowVehicleType
                    // later, falls through with the initializer defaults.
                    break;
            }
        }

        /// <summary>
        /// These three properties have no initializer, so they start at false and 0. Machine
        /// vibration is therefore off unless it is set, even though amplitude 0.9, frequency 4.0,
        /// duration 0.5, interval 0.4–0.4 and type Earthquake all have defaults.
        /// </summary>
        public bool EnableMachineVibration { get; set; }
        /// <summary>
        /// Starts at 0, unlike SnowBallOffsetX, which defaults to -12.
        /// </summary>
        public double SnowBallOffsetY { get; set; }
        /// <summary>
        /// Starts at 0 unless it is set. Compare SnowBallInitialRadius (20) and SnowBallBaseRadius
        /// (3000) when choosing a value.
        /// </summary>
        public double SnowBallMaxRadius { get; set; }
    }
}
