namespace Most.WomensDayAnimation.Services.Rendering.Flag
{
    /// <summary>
    /// Provides wave parameters for flag rendering.
    /// </summary>
    public class FlagRenderOptions
    {
        /// <summary>
        /// Gets or sets the number of segments to divide the flag into.
        /// </summary>
        public int SegmentsCount { get; set; } = 10;

        /// <summary>
        /// Gets or sets the percentage of overlap between adjacent segments (0.0 to 1.0).
        /// </summary>
        public float SegmentOverlap { get; set; } = 0.0f;

        /// <summary>
        /// Gets or sets the maximum vertical displacement in pixels (V-drop of middle segment).
        /// </summary>
        public float WaveAmplitude { get; set; } = 3.0f;

        /// <summary>
        /// Gets or sets the maximum vertical bend in pixels.
        /// </summary>
        public float MaxVerticalBend { get; set; } = 10.0f;

        /// <summary>
        /// Gets or sets the maximum rotation in degrees.
        /// </summary>
        public float MaxRotationDegrees { get; set; } = 12.0f;

        /// <summary>
        /// Gets or sets whether to enable antialiasing for segment rendering.
        /// </summary>
        public bool EnableAntiAlias { get; set; } = true;
    }
}
