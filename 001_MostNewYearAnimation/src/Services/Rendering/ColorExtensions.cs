using SkiaSharp;
using System.Windows.Media;

namespace Most.NewYearAnimation.Services.Rendering
{
    /// <summary>
    /// 颜色转换扩展方法
    /// 将 WPF 颜色类型转换为 SkiaSharp 颜色类型
    /// </summary>
    public static class ColorExtensions
    {
        /// <summary>
        /// 将 WPF 颜色转换为 SkiaSharp 颜色
        /// </summary>
        /// <param name="color">WPF 颜色</param>
        /// <returns>SkiaSharp SKColor</returns>
        public static SKColor ToSKColor(this System.Windows.Media.Color color)
        {
            // SKColor takes alpha as its last argument, while each channel is read from the WPF
            // color by name.
            return new SKColor(color.R, color.G, color.B, color.A);
        }
    }
}
