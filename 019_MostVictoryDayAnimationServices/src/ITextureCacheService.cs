using System;
using SkiaSharp;

namespace Most.VictoryDayAnimation.Services;

/// <summary>
/// Caches bulb and glow textures.
/// </summary>
public interface ITextureCacheService : IDisposable
{
    /// <summary>
    /// Gets a bulb texture of the given size and glow intensity.
    /// </summary>
    SKBitmap GetBulbTexture(float size, float glowIntensity);

    /// <summary>
    /// Gets a glow texture of the given size, intensity and color.
    /// </summary>
    SKBitmap GetGlowTexture(float size, float intensity, SKColor color);

    /// <summary>
    /// Preloads textures for the given colors.
    /// </summary>
    void PreloadTextures(float baseSize, SKColor[] colors);

    /// <summary>
    /// Reloads the base images.
    /// </summary>
    void ReloadBaseImages();
}
