namespace Most.UI.Helpers
{
    using System.Globalization;
    using System.Windows.Media;

    /// <summary>
    /// Colours as "#RRGGBB" text for the theme debug window; a colour that is not fully opaque is
    /// written as "#AARRGGBB".
    /// </summary>
    public static class ColorHelper
    {
        public static string ToHex(Color color)
        {
            return color.A == 0xFF
                ? $"#{color.R:X2}{color.G:X2}{color.B:X2}"
                : $"#{color.A:X2}{color.R:X2}{color.G:X2}{color.B:X2}";
        }

        /// <summary>
        /// Accepts "RRGGBB" or "AARRGGBB", with or without the leading '#'.
        /// </summary>
        public static bool TryFromHex(string text, out Color color)
        {
            color = default(Color);
            var hex = text?.Trim().TrimStart('#');
            if (hex == null || (hex.Length != 6 && hex.Length != 8)
                || !uint.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var value))
            {
                return false;
            }

            var alpha = hex.Length == 8 ? (byte)(value >> 24) : (byte)0xFF;
            color = Color.FromArgb(alpha, (byte)(value >> 16), (byte)(value >> 8), (byte)value);
            return true;
        }
    }
}
