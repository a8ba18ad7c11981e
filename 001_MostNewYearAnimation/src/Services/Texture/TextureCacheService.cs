/*
 * Produces lamp and glow bitmaps for SkiaSharp drawing. The constructor loads two base images from
 * pack resources and draws substitutes for any that fail. GetBulbTexture and GetGlowTexture build
 * composites from those images on first request and keep them in one dictionary under a lock,
 * keyed by rounded size and intensity. Cached bitmaps stay owned by the cache: ReloadBaseImages
 * and Dispose dispose them, so bitmaps handed out earlier become invalid. PreloadTextures warms
 * the cache by requesting a fixed grid of sizes and intensities.
 */
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace Most.NewYearAnimation.Services.Texture
{
    public class TextureCacheService : ITextureCacheService
    {
        /// <summary>
        /// Sends all log messages to Trace.
        /// </summary>
        private static class Logger
        {
            public static void Log(string message)
            {
                Trace.WriteLine(message);
            }
        }

        /// <summary>
        /// Shared by bulb and glow textures; keys start with bulb_ or glow_ so the two kinds never
        /// collide.
        /// </summary>
        private readonly Dictionary<string, SKBitmap> _textureCache = new Dictionary<string, SKBitmap>();
        private readonly object _cacheLock = new object();
        private bool _isDisposed;

        // Пути к изображениям в ресурсах
        private const string BULB_IMAGE_PATH = "pack://application:,,,/Most.NewYearAnimation;component/Images/Lamp.png";
        private const string GLOW_IMAGE_PATH = "pack://application:,,,/Most.NewYearAnimation;component/Images/LampGlow.png";
        
        // Кэшированные базовые изображения
        private SKBitmap _baseBulbImage;
        private SKBitmap _glowSphereImage;
        /// <summary>
        /// Checked by the getters and PreloadTextures; set once both base images, loaded or drawn,
        /// are in place.
        /// </summary>
        private bool _imagesLoaded = false;

        public TextureCacheService()
        {
            LoadBaseImages();
        }

        private void LoadBaseImages()
        {
            try
            {
                // Each image falls back on its own when its resource is missing or cannot be
                // decoded; if anything here throws, both images are replaced by drawn ones.
                _baseBulbImage = LoadImageFromResource(BULB_IMAGE_PATH);
                if (_baseBulbImage == null)
                {
                    Logger.Log("[TextureCache] Не удалось загрузить изображение лампочки, создаем fallback");
                    _baseBulbImage = CreateBulbImageFallback();
                }

                _glowSphereImage = LoadImageFromResource(GLOW_IMAGE_PATH);
                if (_glowSphereImage == null)
                {
                    Logger.Log("[TextureCache] Не удалось загрузить изображение свечения, создаем fallback");
                    _glowSphereImage = CreateGlowSphereImageFallback();
                }

                _imagesLoaded = true;
                Logger.Log("[TextureCache] Базовые изображения успешно загружены");
            }
            catch (Exception ex)
            {
                Logger.Log($"[TextureCache] Ошибка загрузки базовых изображений: {ex.Message}");
                CreateFallbackImages();
            }
        }

        /// <summary>
        /// Returns null instead of throwing for a missing resource or any read error, and leaves
        /// the substitution to the caller.
        /// </summary>
        private SKBitmap LoadImageFromResource(string resourcePath)
        {
            try
            {
                var resourceInfo = System.Windows.Application.GetResourceStream(
                    new Uri(resourcePath, UriKind.RelativeOrAbsolute));

                if (resourceInfo == null)
                {
                    Logger.Log($"[TextureCache] Ресурс не найден: {resourcePath}");
                    return null;
                }

                // The resource stream is disposed with the block; copying it to a memory stream
                // gives Decode a stream positioned at the start.
                using (var stream = resourceInfo.Stream)
                using (var memoryStream = new MemoryStream())
                {
                    stream.CopyTo(memoryStream);
                    memoryStream.Position = 0;
                    return SKBitmap.Decode(memoryStream);
                }
            }
            catch (Exception ex)
            {
                Logger.Log($"[TextureCache] Ошибка загрузки ресурса {resourcePath}: {ex.Message}");
                return null;
            }
        }

        private void CreateFallbackImages()
        {
            Logger.Log("[TextureCache] Создаем fallback изображения");
            _baseBulbImage = CreateBulbImageFallback();
            _glowSphereImage = CreateGlowSphereImageFallback();
            _imagesLoaded = true;
        }

        // Метод для принудительной перезагрузки изображений
        public void ReloadBaseImages()
        {
            // Composites are built under the same lock, so none is created from a base image while
            // that image is being disposed and replaced.
            lock (_cacheLock)
            {
                _baseBulbImage?.Dispose();
                _glowSphereImage?.Dispose();
                
                // Очищаем кэш композитных текстур
                foreach (var texture in _textureCache.Values)
                {
                    // Bitmaps previously returned by the getters are disposed here, so callers
                    // must fetch them again after a reload.
                    texture?.Dispose();
                }
                _textureCache.Clear();

                LoadBaseImages();
                Logger.Log("[TextureCache] Базовые изображения перезагружены");
            }
        }

        public SKBitmap GetBulbTexture(float size, float glowIntensity)
        {
            // Without base images, every call returns a new drawn bitmap that is not cached.
            if (!_imagesLoaded || _baseBulbImage == null)
            {
                Logger.Log("[TextureCache] Базовые изображения не загружены, создаем fallback");
                return CreateBulbImageFallback();
            }

            // Создаем ключ для кэширования с учетом размера и интенсивности
            int intensityLevel = (int)(glowIntensity * 10);
            // Size is rounded to a whole number and intensity truncated to tenths, so size 31.6
            // with intensity 0.57 gives bulb_32_5. The bitmap is built from the first request's
            // exact values and reused for every later request with the same key.
            string key = $"bulb_{size:F0}_{intensityLevel}";

            lock (_cacheLock)
            {
                if (_textureCache.TryGetValue(key, out var cached))
                {
                    return cached;
                }

                var bitmap = CreateCompositeBulbTexture(size, glowIntensity);
                _textureCache[key] = bitmap;
                return bitmap;
            }
        }

        public SKBitmap GetGlowTexture(float size, float intensity, SKColor color)
        {
            if (!_imagesLoaded || _glowSphereImage == null)
            {
                return CreateGlowSphereImageFallback();
            }

            // Создаем ключ для кэширования
            string key = $"glow_{size:F0}_{intensity:F1}_{color.Red}_{color.Green}_{color.Blue}";

            // The glow key rounds intensity to one decimal, so 0.57 becomes 0.6, and it ignores
            // the color's alpha.
            lock (_cacheLock)
            {
                if (_textureCache.TryGetValue(key, out var cached))
                {
                    return cached;
                }

                var bitmap = CreateGlowTexture(size, intensity, color);
                _textureCache[key] = bitmap;
                return bitmap;
            }
        }

        private SKBitmap CreateCompositeBulbTexture(float size, float glowIntensity)
        {
            // Rounds the size up, so 31.4 builds a 32-pixel square even though its key says 31.
            int bitmapSize = (int)Math.Ceiling(size);
            var bitmap = new SKBitmap(bitmapSize, bitmapSize, false);

            using var canvas = new SKCanvas(bitmap);
            canvas.Clear(SKColors.Transparent);

            // Рисуем свечение (если интенсивность > 0)
            if (glowIntensity > 0.01f && _glowSphereImage != null)
            {
                // The glow is 1.2 times the bitmap size and is centred with a negative offset, so
                // its edges are clipped; a 50-pixel bulb gets a 60-pixel glow drawn at (-5, -5).
                float glowSize = bitmapSize * 1.2f; // Свечение чуть больше лампочки

                using var resizedGlow = _glowSphereImage.Resize(
                    new SKImageInfo((int)glowSize, (int)glowSize),
                    SKSamplingOptions.Default
                );

                using var paint = new SKPaint();
                // Modulating by white with alpha intensity times 255 keeps the glow's colors and
                // scales its alpha, so intensity 0.5 gives alpha 127, about half opacity.
                paint.ColorFilter = SKColorFilter.CreateBlendMode(
                    SKColors.White.WithAlpha((byte)(glowIntensity * 255)),
                    SKBlendMode.Modulate
                );

                float glowOffset = (bitmapSize - glowSize) / 2f;
                canvas.DrawBitmap(resizedGlow, glowOffset, glowOffset, paint);
            }

            // Рисуем саму лампочку поверх свечения
            if (_baseBulbImage != null)
            {
                // The bulb is drawn last, stretched to the full square, so it sits on top of the
                // glow.
                using var resizedBulb = _baseBulbImage.Resize(
                    new SKImageInfo(bitmapSize, bitmapSize),
                    SKSamplingOptions.Default
                );

                canvas.DrawBitmap(resizedBulb, 0, 0);
            }

            return bitmap;
        }

        private SKBitmap CreateGlowTexture(float size, float intensity, SKColor color)
        {
            // When the glow image is missing, a gradient is drawn instead; otherwise the image is
            // scaled to the size and modulated by the color, which tints it and scales its alpha
            // by intensity.
            if (_glowSphereImage != null)
            {
                int bitmapSize = (int)Math.Ceiling(size);
                var bitmap = new SKBitmap(bitmapSize, bitmapSize, false);

                using var canvas = new SKCanvas(bitmap);
                canvas.Clear(SKColors.Transparent);

                using var resizedImage = _glowSphereImage.Resize(
                    new SKImageInfo(bitmapSize, bitmapSize),
                    SKSamplingOptions.Default
                );

                using var paint = new SKPaint();
                paint.ColorFilter = SKColorFilter.CreateBlendMode(
                    color.WithAlpha((byte)(intensity * 255)),
                    SKBlendMode.Modulate
                );

                canvas.DrawBitmap(resizedImage, 0, 0, paint);
                return bitmap;
            }

            return CreateGlowTextureFallback(size, intensity, color);
        }

        private SKBitmap CreateBulbImageFallback()
        {
            // Draws a 128-pixel substitute: a filled, antialiased oval with a rounded rectangle
            // below it.
            const int size = 128;
            var bitmap = new SKBitmap(size, size, false);

            using (var canvas = new SKCanvas(bitmap))
            {
                canvas.Clear(SKColors.Transparent);

                using (var paint = new SKPaint())
                {
                    paint.Color = SKColor.Parse("#E0E0E0");
                    paint.Style = SKPaintStyle.Fill;
                    paint.IsAntialias = true;

                    var lampRect = new SKRect(10, 10, 118, 108);
                    canvas.DrawOval(lampRect, paint);

                    paint.Color = SKColor.Parse("#808080");
                    paint.Style = SKPaintStyle.Fill;
                    paint.IsAntialias = true;

                    var baseRect = new SKRect(49, 103, 79, 123);
                    canvas.DrawRoundRect(baseRect, 5, 5, paint);
                }
            }

            return bitmap;
        }

        private SKBitmap CreateGlowSphereImageFallback()
        {
            // Draws a 128-pixel radial gradient that runs from opaque at the centre to transparent
            // at radius 64, with a middle stop at 0.6 of the radius.
            const int size = 128;
            var bitmap = new SKBitmap(size, size, false);

            using (var canvas = new SKCanvas(bitmap))
            {
                canvas.Clear(SKColors.Transparent);

                using (var shader = SKShader.CreateRadialGradient(
                    new SKPoint(64, 64), 64,
                    new[] { SKColors.White, SKColor.Parse("#FFFFE0"), SKColors.Transparent },
                    new[] { 0f, 0.6f, 1f },
                    SKShaderTileMode.Clamp))
                {
                    using (var paint = new SKPaint())
                    {
                        paint.Shader = shader;
                        paint.Style = SKPaintStyle.Fill;
                        paint.IsAntialias = true;
                        canvas.DrawCircle(64, 64, 64, paint);
                    }
                }
            }

            return bitmap;
        }

        private SKBitmap CreateGlowTextureFallback(float size, float intensity, SKColor color)
        {
            int bitmapSize = (int)Math.Ceiling(size);
            var bitmap = new SKBitmap(bitmapSize, bitmapSize, false);
            using var canvas = new SKCanvas(bitmap);
            canvas.Clear(SKColors.Transparent);

            // Integer division sets the centre and radius, so size 25.3 gives a 26-pixel bitmap
            // with centre (13, 13) and radius 13.
            var center = new SKPoint(bitmapSize / 2, bitmapSize / 2);
            int radius = bitmapSize / 2;

            // Alpha falls from intensity times 180 at the centre to intensity times 40 halfway out
            // and 0 at the edge, so even intensity 1 peaks at 180.
            using (var shader = SKShader.CreateRadialGradient(
                center, radius,
                new[] {
                    color.WithAlpha((byte)(intensity * 180)),
                    color.WithAlpha((byte)(intensity * 40)),
                    SKColors.Transparent
                },
                new[] { 0f, 0.5f, 1f },
                SKShaderTileMode.Clamp))
            {
                using (var paint = new SKPaint())
                {
                    paint.Shader = shader;
                    paint.Style = SKPaintStyle.Fill;
                    paint.IsAntialias = true;
                    canvas.DrawCircle(center, radius, paint);
                }
            }

            return bitmap;
        }

        public void PreloadTextures(float baseSize, SKColor[] colors)
        {
            if (!_imagesLoaded)
            {
                Logger.Log("[TextureCache] Нельзя предзагрузить текстуры: базовые изображения не загружены");
                return;
            }

            try
            {
                // Three sizes times eleven intensity steps give up to 33 bulb requests. Each is
                // followed by glow requests at 2.5 times the size for at most the first three
                // colors, and keys already cached are simply returned.
                float[] sizes = { baseSize * 0.8f, baseSize, baseSize * 1.2f };

                foreach (var size in sizes)
                {
                    for (int i = 0; i <= 10; i++)
                    {
                        float intensity = i / 10f;
                        GetBulbTexture(size, intensity);

                        foreach (var color in colors.Take(3))
                        {
                            GetGlowTexture(size * 2.5f, intensity, color);
                        }
                    }
                }

                Logger.Log($"[TextureCache] Предзагружено текстур: {_textureCache.Count}");
            }
            catch (Exception ex)
            {
                // Any failure, such as a null colors array, is logged and ends the preload early,
                // keeping whatever was cached so far.
                Logger.Log($"[TextureCache] Ошибка при предзагрузке текстур: {ex.Message}");
            }
        }

        public void Dispose()
        {
            if (_isDisposed) return;
            // Later calls return early; cached composites and both base images are disposed under
            // the cache lock.
            _isDisposed = true;

            lock (_cacheLock)
            {
                foreach (var texture in _textureCache.Values)
                {
                    texture?.Dispose();
                }
                _textureCache.Clear();

                _baseBulbImage?.Dispose();
                _glowSphereImage?.Dispose();
            }

            Logger.Log("[TextureCache] Ресурсы освобождены");
        }
    }
}
