namespace Talritra.Model
{
    public enum PlatformType
    {
        /// <summary>
        /// Zero is the default value, so an unset PlatformType reads as Custom; the order of the
        /// other members fixes their numeric values.
        /// </summary>
        Custom = 0,
        TalritraGameCenter,
        BASE,
        Steam,
        VKPlay,
        /// <summary>
        /// Other names callers use for the same values.
        /// </summary>
        None = Custom,
        Talritra = TalritraGameCenter,
        GameCenter = TalritraGameCenter
    }
}
