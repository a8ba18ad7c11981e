/*
 * Caches SkiaSharp bitmaps of a light bulb and its glow. The two base images come from WPF pack
 * resources when the service is constructed, and procedurally drawn substitutes replace any image
 * that is missing or fails to decode. GetBulbTexture and GetGlowTexture build a string key from
 * the size, the intensity and, for glow, the colour. They look the key up under a shared lock, and
 * on a miss they render a new bitmap by resizing and tinting the base images and store it.
 * PreloadTextures fills the cache ahead of time by calling both getters over a grid of sizes and
 * intensities. ReloadBaseImages and Dispose free the base images and every cached bitmap, and
 * callers hold the cached instances themselves, so bitmaps already handed out are disposed along
 * with the cache.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SkiaSharp;

namespace Most.VictoryDayAnimation.Services
{
    /// <summary>
    /// Сервис для кэширования текстур лампочек и свечений
    /// </summary>
    public class TextureCacheService : ITextureCacheService, IDisposable
    {
        /// <summary>
        /// Bitmaps stored here are owned by the cache. Callers get the same instance back, and
        /// ReloadBaseImages and Dispose dispose these bitmaps.
        /// </summary>
        private readonly Dictionary<string, SKBitmap> _textureCache = new Dictionary<string, SKBitmap>();
        /// <summary>
        /// Every lookup, insert and clear takes this lock. On a miss the new texture is also
        /// rendered while the lock is held, so concurrent getters wait for each other.
        /// </summary>
        private readonly object _cacheLock = new object();
        private bool _isDisposed;

        // Пути к ресурсам в проекте
        private const string BULB_IMAGE_PATH = "pack://application:,,,/Most.VictoryDayAnimation;component/Images/Lamp.png";
        private const string GLOW_IMAGE_PATH = "pack://application:,,,/Most.VictoryDayAnimation;component/Images/LampGlow.png";

        // Базовые изображения
        private SKBitmap _baseBulbImage;
        private SKBitmap _glowSphereImage;
        private bool _imagesLoaded;

        // Логгер
        private static class Logger
        {
            public static void Log(string message)
            {
                System.Diagnostics.Trace.WriteLine(message);
            }
        }

        // Конструктор для загрузки базовых изображений
        public TextureCacheService()
        {
            // Loading happens in the constructor so both base images exist before the first getter
            // call. LoadBaseImages catches its own exceptions, so construction does not fail on
            // missing resources.
            LoadBaseImages();
        }

        private void LoadBaseImages()
        {
            try
            {
                // Загружаем изображение лампочки из ресурсов
                _baseBulbImage = LoadImageFromResource(BULB_IMAGE_PATH);
                // LoadImageFromResource returns null both for a missing resource and for any
                // exception while reading or decoding, so this one check covers every load
                // failure.
                if (_baseBulbImage == null)
                {
                    Logger.Log("[TextureCache] Не удалось загрузить изображение лампочки, создаем fallback");
                    _baseBulbImage = CreateBulbImageFallback();
                }

                // Загружаем изображение свечения из ресурсов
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
                // Reached only if something after the individual null checks throws. Both images
                // are then replaced with drawn fallbacks, even one that had loaded.
                CreateFallbackImages();
            }
        }

        private SKBitmap LoadImageFromResource(string resourcePath)
        {
            try
            {
                // Needs the WPF Application resource system. A lookup that yields no stream ends
                // in the null return below, and one that throws is caught at the bottom of the
                // method.
                var streamInfo = System.Windows.Application.GetResourceStream(
                    new Uri(resourcePath, UriKind.RelativeOrAbsolute));

                using (var stream = streamInfo?.Stream)
                {
                    if (stream == null)
                    {
                        Logger.Log($"[TextureCache] Ресурс не найден: {resourcePath}");
                        return null;
                    }

                    // Копируем поток в MemoryStream, так как SKBitmap.Decode требует поддерживаемый поток
                    using (var memoryStream = new MemoryStream())
                    {
                        stream.CopyTo(memoryStream);
                        // CopyTo leaves the position at the end, so it is rewound to 0. Otherwise
                        // Decode would start reading at the end and find no data.
                        memoryStream.Position = 0;
                        // Decode returns null for data it cannot decode, and the caller treats
                        // that like a missing resource.
                        return SKBitmap.Decode(memoryStream);
                    }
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

        /// <summary>
        /// Перезагружает базовые изображения
        /// </summary>
        public void ReloadBaseImages()
        {
            lock (_cacheLock)
            {
                // The old base images are disposed before LoadBaseImages assigns new ones, all
                // inside the lock, so no getter can render from a half-replaced pair.
                _baseBulbImage?.Dispose();
                _glowSphereImage?.Dispose();

                // Очищаем кэш текстур, так как базовые изображения изменились
                foreach (var texture in _textureCache.Values)
                {
                    texture?.Dispose();
                }
                // Every cached bitmap was composited from the old base images, so all of them are
                // dropped. Bitmaps callers still hold are disposed as well.
                _textureCache.Clear();

                LoadBaseImages();
                Logger.Log("[TextureCache] Базовые изображения перезагружены");
            }
        }

        /// <summary>
        /// Получает текстуру лампочки (композит из двух слоев) с кэшированием
        /// </summary>
        public SKBitmap GetBulbTexture(float size, float glowIntensity)
        {
            if (!_imagesLoaded || _baseBulbImage == null)
            {
                Logger.Log("[TextureCache] Базовые изображения не загружены, создаем fallback");
                // This result is not cached and is always 128×128 whatever size was asked for, so
                // each call allocates a new bitmap.
                return CreateBulbImageFallback();
            }

            // Intensity is truncated to tenths, so 0.57 and 0.59 both give 5. Size is rounded by
            // F0, so 31.6 and 32.4 both give "32". Both calls therefore share the key "bulb_32_5"
            // and receive whichever texture was rendered first.
            int intensityKey = (int)(glowIntensity * 10);
            var cacheKey = $"bulb_{size:F0}_{intensityKey}";

            lock (_cacheLock)
            {
                if (_textureCache.TryGetValue(cacheKey, out var cachedTexture))
                {
                    return cachedTexture;
                }

                var texture = CreateCompositeBulbTexture(size, glowIntensity);
                _textureCache[cacheKey] = texture;
                return texture;
            }
        }

        /// <summary>
        /// Получает текстуру свечения с кэшированием
        /// </summary>
        public SKBitmap GetGlowTexture(float size, float intensity, SKColor color)
        {
            if (!_imagesLoaded || _glowSphereImage == null)
            {
                return CreateGlowSphereImageFallback();
            }

            // Unlike the bulb key, F1 rounds the intensity, so 0.57 becomes "0.6". Only the RGB
            // channels are in the key, so colours that differ only in alpha share one texture.
            var cacheKey = $"glow_{size:F0}_{intensity:F1}_{color.Red}_{color.Green}_{color.Blue}";

            lock (_cacheLock)
            {
                if (_textureCache.TryGetValue(cacheKey, out var cachedTexture))
                {
                    return cachedTexture;
                }

                var texture = CreateGlowTexture(size, intensity, color);
                _textureCache[cacheKey] = texture;
                return texture;
            }
        }

        /// <summary>
        /// Создает композитную текстуру лампочки, накладывая свечение на основу
        /// </summary>
        private SKBitmap CreateCompositeBulbTexture(float size, float glowIntensity)
        {
            // The size is rounded up, so 31.2 yields a 32×32 bitmap.
            int imageSize = (int)Math.Ceiling(size);
            var bitmap = new SKBitmap(imageSize, imageSize, false);

            using (var canvas = new SKCanvas(bitmap))
            {
                canvas.Clear(SKColors.Transparent);

                // Сначала рисуем свечение (если интенсивность достаточна)
                if (glowIntensity > 0.01f && _glowSphereImage != null)
                {
                    // The glow is drawn larger than the canvas and centred with a negative offset,
                    // so its outer edge is clipped. For imageSize 32: glowSize is 38.4, the
                    // resized glow is 38 pixels, and the offset is (32 − 38.4) / 2 = −3.2.
                    float glowSize = imageSize * 1.2f;
                    // The intensity becomes an alpha byte, so 0.5 gives 127.
                    byte glowAlpha = (byte)(glowIntensity * 255);

                    using (var glowImage = _glowSphereImage.Resize(
                        new SKImageInfo((int)glowSize, (int)glowSize), SKSamplingOptions.Default))
                    {
                        // Modulate with white at the given alpha multiplies every pixel by
                        // alpha/255. This fades the glow by the intensity and leaves its hue
                        // unchanged.
                        using (var glowPaint = new SKPaint
                        {
                            ColorFilter = SKColorFilter.CreateBlendMode(
                                SKColors.White.WithAlpha(glowAlpha), SKBlendMode.Modulate)
                        })
                        {
                            float offset = (imageSize - glowSize) / 2;
                            canvas.DrawBitmap(glowImage, offset, offset, glowPaint);
                        }
                    }
                }

                // Затем рисуем основу лампочки
                if (_baseBulbImage != null)
                {
                    using (var resizedBulb = _baseBulbImage.Resize(
                        new SKImageInfo(imageSize, imageSize), SKSamplingOptions.Default))
                    {
                        canvas.DrawBitmap(resizedBulb, 0, 0);
                    }
                }
            }

            return bitmap;
        }

        /// <summary>
        /// Создает текстуру свечения
        /// </summary>
        private SKBitmap CreateGlowTexture(float size, float intensity, SKColor color)
        {
            // If no glow base image exists, a radial gradient is drawn instead.
            if (_glowSphereImage != null)
            {
                int imageSize = (int)Math.Ceiling(size);
                var bitmap = new SKBitmap(imageSize, imageSize, false);

                using (var canvas = new SKCanvas(bitmap))
                {
                    canvas.Clear(SKColors.Transparent);

                    // Рисуем уменьшенное и окрашенное изображение свечения
                    using (var resizedGlow = _glowSphereImage.Resize(
                        new SKImageInfo(imageSize, imageSize), SKSamplingOptions.Default))
                    {
                        // Modulate with the requested colour tints the white glow image toward
                        // that colour and scales its alpha by the intensity. For example, pure red
                        // at intensity 0.5 gives red pixels at about half opacity.
                        using (var colorFilter = new SKPaint
                        {
                            ColorFilter = SKColorFilter.CreateBlendMode(
                                color.WithAlpha((byte)(intensity * 255)), SKBlendMode.Modulate)
                        })
                        {
                            canvas.DrawBitmap(resizedGlow, 0, 0, colorFilter);
                        }
                    }
                }

                return bitmap;
            }

            // Fallback: создаем простую радиальную градацию
            return CreateGlowTextureFallback(size, intensity, color);
        }

        /// <summary>
        /// Создает fallback изображение лампочки (если ресурс не найден)
        /// </summary>
        private SKBitmap CreateBulbImageFallback()
        {
            // The size is fixed at 128 and does not depend on the requested size. The shapes below
            // use coordinates in that 128-pixel space.
            var bitmap = new SKBitmap(128, 128, false);

            using (var canvas = new SKCanvas(bitmap))
            {
                canvas.Clear(SKColors.Transparent);

                // Основа лампочки
                using (var paint = new SKPaint
                {
                    Color = SKColor.Parse("#E0E0E0"),
                    Style = SKPaintStyle.Fill,
                    IsAntialias = true
                })
                {
                    var bounds = new SKRect(10, 10, 118, 108);
                    canvas.DrawOval(bounds, paint);
                }

                // Цоколь
                using (var paint = new SKPaint
                {
                    Color = SKColor.Parse("#808080"),
                    Style = SKPaintStyle.Fill,
                    IsAntialias = true
                })
                {
                    // The cap rectangle spans y 103 to 123, so it overlaps the bottom of the oval,
                    // which ends at 108, and joins the two shapes.
                    var bounds = new SKRect(49, 103, 79, 123);
                    canvas.DrawRoundRect(bounds, 5, 5, paint);
                }
            }

            return bitmap;
        }

        /// <summary>
        /// Создает fallback изображение свечения
        /// </summary>
        private SKBitmap CreateGlowSphereImageFallback()
        {
            var bitmap = new SKBitmap(128, 128, false);

            using (var canvas = new SKCanvas(bitmap))
            {
                canvas.Clear(SKColors.Transparent);

                // Создаем радиальную градацию
                using (var shader = SKShader.CreateRadialGradient(
                    new SKPoint(64, 64),
                    64,
                    new[] { SKColors.White, SKColor.Parse("#FFFFE0"), SKColors.Transparent },
                    new[] { 0f, 0.6f, 1f },
                    SKShaderTileMode.Clamp))
                {
                    using (var paint = new SKPaint
                    {
                        Shader = shader,
                        Style = SKPaintStyle.Fill,
                        IsAntialias = true
                    })
                    {
                        canvas.DrawCircle(64, 64, 64, paint);
                    }
                }
            }

            return bitmap;
        }

        /// <summary>
        /// Создает fallback текстуру свечения
        /// </summary>
        private SKBitmap CreateGlowTextureFallback(float size, float intensity, SKColor color)
        {
            int imageSize = (int)Math.Ceiling(size);
            var bitmap = new SKBitmap(imageSize, imageSize, false);

            using (var canvas = new SKCanvas(bitmap))
            {
                canvas.Clear(SKColors.Transparent);

                // Integer division: imageSize 33 gives a centre of 16 and a radius of 16, so odd
                // sizes leave a one-pixel strip past the circle.
                var center = new SKPoint(imageSize / 2, imageSize / 2);
                var radius = imageSize / 2;

                // The centre alpha is intensity × 180, fading to intensity × 40 at half the radius
                // and to nothing at the edge. Intensity 1 gives 180 and then 40.
                using (var shader = SKShader.CreateRadialGradient(
                    center,
                    radius,
                    new[] { color.WithAlpha((byte)(intensity * 180)),
                           color.WithAlpha((byte)(intensity * 40)),
                           SKColors.Transparent },
                    new[] { 0f, 0.5f, 1f },
                    SKShaderTileMode.Clamp))
                {
                    using (var paint = new SKPaint
                    {
                        Shader = shader,
                        Style = SKPaintStyle.Fill,
                        IsAntialias = true
                    })
                    {
                        canvas.DrawCircle(center, radius, paint);
                    }
                }
            }

            return bitmap;
        }

        /// <summary>
        /// Предзагружает текстуры для ожидаемых размеров
        /// </summary>
        public void PreloadTextures(float baseSize, SKColor[] colors)
        {
            // _imagesLoaded is set only at the end of a successful load or by
            // CreateFallbackImages, so this return is taken only when neither of them has run.
            if (!_imagesLoaded)
            {
                Logger.Log("[TextureCache] Нельзя предзагрузить текстуры: базовые изображения не загружены");
                return;
            }

            try
            {
                // Three sizes times eleven intensities (0.0 to 1.0 in steps of 0.1) gives up to 33
                // bulb textures. Sizes that round to the same F0 value share keys.
                float[] sizes = { baseSize * 0.8f, baseSize, baseSize * 1.2f };

                foreach (float size in sizes)
                {
                    // Предзагружаем текстуры лампочек с разной интенсивностью свечения
                    for (int intensity = 0; intensity <= 10; intensity++)
                    {
                        float intensityValue = intensity / 10.0f;
                        // If colors is null, Take throws right after this first bulb texture is
                        // cached, and the catch below only logs the exception.
                        GetBulbTexture(size, intensityValue);

                        // Предзагружаем текстуры свечения для первых 3 цветов
                        foreach (var color in System.Linq.Enumerable.Take(colors, 3))
                        {
                            // Glow textures are preloaded at 2.5 times the bulb size, for at most
                            // the first three colours. That adds up to 99 glow entries.
                            GetGlowTexture(size * 2.5f, intensityValue, color);
                        }
                    }
                }

                // The count includes every entry in the cache, not just the ones added by this
                // call.
                Logger.Log($"[TextureCache] Предзагружено текстур: {_textureCache.Count}");
            }
            catch (Exception ex)
            {
                Logger.Log($"[TextureCache] Ошибка при предзагрузке текстур: {ex.Message}");
            }
        }

        /// <summary>
        /// Освобождает ресурсы
        /// </summary>
        public void Dispose()
        {
            // The flag makes repeated Dispose calls do nothing. It is set before the lock is
            // taken, so a second caller returns at once.
            if (_isDisposed) return;
            _isDisposed = true;

            lock (_cacheLock)
            {
                foreach (var texture in _textureCache.Values)
                {
                    texture?.Dispose();
                }
                _textureCache.Clear();

                // The base images are freed last, after every cached bitmap built from them.
                _baseBulbImage?.Dispose();
                _glowSphereImage?.Dispose();
            }

            Logger.Log("[TextureCache] Ресурсы освобождены");
        }
    }
}
