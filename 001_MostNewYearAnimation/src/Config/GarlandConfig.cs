using System.Windows.Media;

namespace Most.NewYearAnimation.Config
{
    /// <summary>
    /// Конфигурация праздничной гирлянды (RU: настройки гирлянды; EN: garland settings)
    /// </summary>
    public class GarlandConfig
    {
        /// <summary>
        /// Показывать гирлянду сразу (RU: вкл/выкл; EN: show on start)
        /// </summary>
        public bool InitiallyVisible { get; set; } = true;

        /// <summary>
        /// Гирлянда слева (RU: вкл/выкл; EN: show on left)
        /// </summary>
        public bool OnLeft { get; set; } = false;

        /// <summary>
        /// Гирлянда справа (RU: вкл/выкл; EN: show on right)
        /// </summary>
        public bool OnRight { get; set; } = false;

        /// <summary>
        /// Автопереключение режимов (RU: вкл/выкл; EN: auto mode switching)
        /// </summary>
        public bool AutoCycleModes { get; set; } = true;

        /// <summary>
        /// Гирлянда вверху (RU: вкл/выкл; EN: show on top)
        /// </summary>
        public bool OnTop { get; set; } = true;

        /// <summary>
        /// Количество лампочек (RU; EN: number of bulbs)
        /// </summary>
        public int BulbCount { get; set; } = 25;

        /// <summary>
        /// Размер лампочки (RU: px; EN: bulb size)
        /// </summary>
        public double BulbSize { get; set; } = 15;

        /// <summary>
        /// Цвета лампочек (RU: список; EN: bulb colors)
        /// </summary>
        public Color[] BulbColors { get; set; } = new Color[]
        {
            Colors.Red,
            Colors.Green,
            Colors.Blue,
            Colors.Orange,
            Colors.Yellow
        };

        /// <summary>
        /// Толщина провода (RU: px; EN: wire thickness)
        /// </summary>
        public double WireThickness { get; set; } = 3;

        /// <summary>
        /// Цвет провода (RU: ARGB; EN: wire color)
        /// </summary>
        public Color WireColor { get; set; } = Color.FromArgb(100, 0, 100, 0);

        /// <summary>
        /// Длина режима (RU: сек; EN: mode duration)
        /// </summary>
        public double ModeDurationSeconds { get; set; } = 3;

        /// <summary>
        /// Плавное мигание (RU: скорость; EN: slow blink speed)
        /// </summary>
        public double SmoothBlinkSpeed { get; set; } = 0.5;

        /// <summary>
        /// Волновой режим (RU: скорость; EN: wave speed)
        /// </summary>
        public double WaveSpeed { get; set; } = 0.8;

        /// <summary>
        /// Длина волны (RU: 0..1; EN: wave length)
        /// </summary>
        public double WaveLength { get; set; } = 0.3;

        /// <summary>
        /// Цикл цветной радуги (RU: сек; EN: color cycle duration)
        /// </summary>
        public float ColorCycleDuration { get; set; } = 4.0f;

        /// <summary>
        /// Цикл четные/нечетные (RU: сек; EN: even/odd cycle duration)
        /// </summary>
        public float EvenOddCycleDuration { get; set; } = 2.0f;

        /// <summary>
        /// Волновой режим (RU: сек; EN: wave mode duration)
        /// </summary>
        public float WaveModeDuration { get; set; } = 3.0f;

        /// <summary>
        /// Кол-во волн (RU; EN: number of waves)
        /// </summary>
        public int WaveCount { get; set; } = 6;

        /// <summary>
        /// Амплитуда провода (RU: px; EN: wire amplitude)
        /// </summary>
        public double WaveAmplitude { get; set; } = 10;

        /// <summary>
        /// Частота волн (RU: Гц; EN: wave frequency)
        /// </summary>
        public double WaveFrequency { get; set; } = 22;

        /// <summary>
        /// Яркость лампочки (RU: 0..1; EN: bulb brightness)
        /// </summary>
        public double BulbBrightness { get; set; } = 1.0;

        /// <summary>
        /// Интенсивность свечения (RU: 0..1; EN: glow intensity)
        /// </summary>
        public double GlowIntensity { get; set; } = 0.7;

        /// <summary>
        /// Множитель свечения (RU: коэф; EN: glow size multiplier)
        /// </summary>
        public double GlowSizeMultiplier { get; set; } = 2.5;

        /// <summary>
        /// Блик (RU: вкл/выкл; EN: show highlight)
        /// </summary>
        public bool EnableHighlight { get; set; } = true;

        /// <summary>
        /// Размер блика (RU: доля 0..1; EN: size ratio)
        /// </summary>
        public double HighlightSizeRatio { get; set; } = 0.15;

        /// <summary>
        /// Смещение блика по X (RU: -1..1; EN: X offset)
        /// </summary>
        public double HighlightOffsetX { get; set; } = -0.22;

        /// <summary>
        /// Смещение блика по Y (RU: -1..1; EN: Y offset)
        /// </summary>
        public double HighlightOffsetY { get; set; } = -0.15;

        /// <summary>
        /// Цвет блика (RU: цвет; EN: color)
        /// </summary>
        public Color HighlightColor { get; set; } = Colors.White;

        /// <summary>
        /// Прозрачность блика (RU: 0..1; EN: opacity)
        /// </summary>
        public double HighlightOpacity { get; set; } = 0.6;

        /// <summary>
        /// Минимальная яркость свечения (RU: 0..1; EN: min brightness)
        /// </summary>
        public double HighlightMinBrightness { get; set; } = 0.2;
    }
}
