namespace Talritra.Model
{
    public static class PlatformTypeExtensions
    {
        /// <summary>
        /// The resource text "Talritra.Model.PlatformType.{name}" (the key itself where no resource
        /// is loaded).
        /// </summary>
        public static string LocalizedName(this PlatformType platform) => Resources.Message($"Talritra.Model.PlatformType.{platform}");
    }
}
