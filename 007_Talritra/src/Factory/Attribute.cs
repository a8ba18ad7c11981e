namespace Talritra.Factory
{
    public static class Attribute
    {
        /// <summary>
        /// Boolean XML attributes: "true" (any case) or "1" is true; a missing attribute is false,
        /// so false is written as null and left out.
        /// </summary>
        public static class Boolean
        {
            public static bool Generate(string value)
                => bool.TryParse(value, out bool result) ? result : value?.Trim() == "1";

            public static string Generate(bool value) => value ? "true" : null;
        }
    }
}
