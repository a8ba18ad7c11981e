namespace Most.NewYearAnimation.Services.Animation
{
    /// <summary>
    /// Типы лампочек гирлянды
    /// </summary>
    public enum BulbType
    {
        /// <summary>
        /// Only Default carries a description. The values are implicit, 0 to 4.
        /// </summary>
        Default,       // Лампочки горизонтальной гирлянды
        Round,
        Teardrop,
        Star,
        Snowflake
    }
}
