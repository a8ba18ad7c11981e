using System;
using SkiaSharp;

namespace Most.NewYearAnimation.Services.Texture
{
    /// <summary>
    /// Интерфейс для кэширования текстур лампочек и свечения
    /// </summary>
    public interface ITextureCacheService : IDisposable
    {
        /// <summary>
        /// Получает текстуру лампочки с нужными параметрами
        /// </summary>
        SKBitmap GetBulbTexture(float size, float glowIntensity);

        /// <summary>
        /// Получает текстуру свечения с нужными параметрами
        /// </summary>
        SKBitmap GetGlowTexture(float size, float intensity, SKColor color);

        /// <summary>
        /// Предварительно загружает текстуры
        /// </summary>
        void PreloadTextures(float baseSize, SKColor[] colors);

        /// <summary>
        /// Перезагружает базовые изображения
        /// </summary>
        void ReloadBaseImages();
    }
}
