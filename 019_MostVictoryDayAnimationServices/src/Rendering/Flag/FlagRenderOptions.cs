namespace Most.VictoryDayAnimation.Services.Rendering.Flag
{
    /// <summary>
    /// Конфигурация рендеринга флага.
    /// Изолированная от источника конфигурации.
    /// </summary>
    public class FlagRenderOptions
    {
        /// <summary>
        /// Количество сегментов флага (для плавности анимации)
        /// </summary>
        public int SegmentsCount { get; set; } = 8;

        /// <summary>
        /// Амплитуда волнения флага в пикселях
        /// </summary>
        public float WaveAmplitude { get; set; } = 4f;

        /// <summary>
        /// Максимальный уровень вертикального изгиба
        /// </summary>
        public float MaxVerticalBend { get; set; } = 12f;

        /// <summary>
        /// Максимальный угол вращения для концевых сегментов (градусы)
        /// </summary>
        public float MaxRotationDegrees { get; set; } = 15f;

        /// <summary>
        /// Перекрытие между сегментами для устранения разрывов
        /// </summary>
        public float SegmentOverlap { get; set; } = 2f;

        /// <summary>
        /// Включить сглаживание для плавности рендеринга
        /// </summary>
        public bool EnableAntiAlias { get; set; } = true;
    }
}
