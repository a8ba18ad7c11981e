using Most.NewYearAnimation.Services.Texture;
using SkiaSharp;
using Xunit;

namespace Most.NewYearAnimation.Tests
{
    /// <summary>
    /// GarlandConfig holds System.Windows.Media.Color, so neither garland service nor the garland
    /// RenderService can be built here. The texture cache they draw bulbs with takes Skia values;
    /// Lamp.png and LampGlow.png are not in the repository, so it works from its drawn fallbacks.
    /// </summary>
    public class GarlandTests
    {
        [Fact]
        public void GlowTextureTakesTheBulbColourAndTexturesAreCachedBySizeAndIntensity()
        {
            using var cache = new TextureCacheService();
            cache.PreloadTextures(20, new[] { SKColors.Red, SKColors.Blue });

            var glow = cache.GetGlowTexture(50, 1f, SKColors.Red);
            var centre = glow.GetPixel(25, 25);

            Assert.Equal(50, glow.Width);
            Assert.True(centre.Alpha > 200 && centre.Red > 200 && centre.Green < 50 && centre.Blue < 50, centre.ToString());
            Assert.Equal(0, glow.GetPixel(1, 1).Alpha);
            Assert.Same(glow, cache.GetGlowTexture(50, 1f, SKColors.Red));
            Assert.Same(cache.GetBulbTexture(20, 0.51f), cache.GetBulbTexture(20, 0.59f));
            Assert.NotSame(cache.GetBulbTexture(20, 0.5f), cache.GetBulbTexture(20, 0.9f));
        }
    }
}
