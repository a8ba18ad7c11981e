/*
 * Draws a garland onto a SkiaSharp canvas: wavy wires along whichever of the top, left and right
 * edges the configuration enables, plus a glow bitmap and a bulb bitmap for each animated bulb.
 * Render is the entry point. Under a lock it rescales bulb positions when the canvas size changes,
 * mirrors each AnimatedBulb into a cache keyed by index, draws the wires, then draws the cached
 * bulbs in ascending glow-intensity groups. Glow and bulb bitmaps come from the texture cache
 * service, which PrepareResources can warm once for the configured bulb size and colours. The wire
 * paints are built once in the constructor, and their alpha is rewritten on every frame.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SkiaSharp;
using Most.NewYearAnimation.Config;
using Most.NewYearAnimation.Services.Animation;
using Most.NewYearAnimation.Services.Texture;

namespace Most.NewYearAnimation.Services.Rendering
{
    /// <summary>
    /// 流畅的渲染服务，用于显示圣诞节灯光
    /// 实现了一个缓存的渲染管道，用于绘制电线和灯泡。
    /// </summary>
    public class RenderService : IRenderService, IDisposable
    {
        /// <summary>
        /// 用于渲染的缓存渲染数据
        /// 存储每个灯泡的最终渲染状态
        /// </summary>
        private class CachedBulbRender
        {
            /// <summary>
            /// 画布上的 X, Y 坐标
            /// </summary>
            public SKPoint Position { get; set; }

            /// <summary>
            /// 灯泡的颜色
            /// </summary>
            public SKColor Color { get; set; }

            /// <summary>
            /// 当前光晕强度（0.0 - 1.0）
            /// </summary>
            public float GlowIntensity { get; set; }

            /// <summary>
            /// 基础亮度（0.0 - 1.0）
            /// </summary>
            public float BaseBrightness { get; set; } = 1.0f;

            /// <summary>
            /// 基础光晕强度（0.0 - 1.0）
            /// </summary>
            public float BaseGlowIntensity { get; set; } = 1.0f;

            /// <summary>
            /// 每个灯泡的当前亮度倍增器
            /// </summary>
            public float CurrentBrightness { get; set; }

            /// <summary>
            /// 标记为需要重新渲染
            /// </summary>
            public bool NeedsUpdate { get; set; }
        }

        private readonly ITextureCacheService _textureCache;
        private readonly GarlandConfig _config;

        /// <summary>
        /// Set once PrepareResources has run, so later calls skip the preload.
        /// </summary>
        private bool _resourcesPrepared;
        // 渲染缓存
        private readonly Dictionary<int, CachedBulbRender> _cachedBulbs = new Dictionary<int, CachedBulbRender>();
        /// <summary>
        /// Render and Dispose both take this lock, so paints are not disposed and the cache is not
        /// cleared partway through a frame.
        /// </summary>
        private readonly object _renderLock = new object();

        // 绘制包
        private SKPaint _wirePaint;
        /// <summary>
        /// A thinner paint at 0.7 of the wire thickness, used in place of the main paint while
        /// visibility is below 0.3.
        /// </summary>
        private SKPaint _wirePaintFaded;

        // 当前画布大小
        private float _currentWidth = 800f;
        /// <summary>
        /// The last size passed to Render; DrawGarlandWires computes wire endpoints from these
        /// fields.
        /// </summary>
        private float _currentHeight = 600f;

        // 用于平滑大小调整的先前大小
        private float _previousWidth = 800f;
        /// <summary>
        /// The size bulb positions were last scaled against. It starts at 800×600, so a first frame
        /// at another size rescales incoming positions by the ratio to 800×600.
        /// </summary>
        private float _previousHeight = 600f;



        /// <summary>
        /// Both dependencies are required. Wire colour and thickness are read only here, when the
        /// paints are created.
        /// </summary>
        public RenderService(ITextureCacheService textureCache, GarlandConfig config)
        {
            _textureCache = textureCache ?? throw new ArgumentNullException(nameof(textureCache));
            _config = config ?? throw new ArgumentNullException(nameof(config));

            InitializePaints();
        }

        /// <summary>
        /// 初始化渲染包
        /// </summary>
        private void InitializePaints()
        {
            // 使用电线颜色创建电线笔刷
            var wireColor = new SKColor(_config.WireColor.R, _config.WireColor.G, _config.WireColor.B, _config.WireColor.A);

            // 主要电线笔刷
            _wirePaint = new SKPaint
            {
                Color = wireColor,
                StrokeWidth = (float)_config.WireThickness,
                Style = SKPaintStyle.Stroke,
                IsAntialias = true,
                StrokeCap = SKStrokeCap.Round,
                StrokeJoin = SKStrokeJoin.Round
            };

            // 淡出电线笔刷 - 减少动画中的透明度
            _wirePaintFaded = new SKPaint
            {
                Color = wireColor.WithAlpha(100),
                StrokeWidth = (float)(_config.WireThickness * 0.7),
                Style = SKPaintStyle.Stroke,
                IsAntialias = true,
                StrokeCap = SKStrokeCap.Round
            };
        }

        /// <summary>
        /// 预加载所有灯泡颜色的纹理以提高渲染性能
        /// </summary>
        public void PrepareResources()
        {
            if (_resourcesPrepared)
                return;

            // 预加载灯泡颜色纹理以提高性能
            var skColors = _config.BulbColors.Select(c => new SKColor(c.R, c.G, c.B, c.A)).ToArray();
            // Converts every configured bulb colour to SKColor and asks the texture cache to
            // preload them at the configured bulb size.
            _textureCache.PreloadTextures((float)(_config.BulbSize), skColors);

            _resourcesPrepared = true;
        }
        /// <summary>
        /// 渲染电线和所有灯泡及其光晕效果
        /// </summary>
        public void Render(SKCanvas canvas, float visibility, List<AnimatedBulb> bulbs, float width, float height)
        {
            // Returns before touching the size fields or the cache when the garland is nearly
            // invisible or there are no bulbs.
            if (visibility < 0.01f || bulbs == null || bulbs.Count == 0)
                return;

            // Stored before the lock is taken; DrawGarlandWires reads these fields to place the
            // wires.
            _currentWidth = width;
            _currentHeight = height;

            // Order matters here. Positions are rescaled before the cache refresh, so new cache
            // entries copy the rescaled positions, and wires are drawn before bulbs so the bulbs
            // sit on top.
            lock (_renderLock)
            {
                // 更新动画大小时缓存灯泡位置
                UpdateBulbPositions(bulbs, width, height);
                // 从 AnimatedBulbs 更新渲染状态
                UpdateRenderCache(bulbs);

                // 画电线
                RenderWires(canvas, visibility);

                // 用动画渲染缓存灯泡
                RenderCachedBulbs(canvas, visibility);
            }
        }
        /// <summary>
        ///     更新灯泡位置以适应当前显示
        ///    调整画布尺寸变化时的灯泡位置
        /// </summary>
        private void UpdateBulbPositions(List<AnimatedBulb> bulbs, float width, float height)
        {
            // Rescales only when a dimension changed by more than one unit. For example, a width
            // change from 800 to 1000 gives scaleX 1.25, which moves a bulb at X 400 to X 500.
            if (Math.Abs(_previousWidth - width) > 1f || Math.Abs(_previousHeight - height) > 1f)
            {
                float scaleX = _previousWidth > 0 ? width / _previousWidth : 1f;
                float scaleY = _previousHeight > 0 ? height / _previousHeight : 1f;

                // 在缓存大小调整的情况下移动灯泡
                foreach (var bulb in bulbs)
                {
                    // Writes back into the caller's AnimatedBulb objects, so the rescaled
                    // positions carry over to later frames.
                    bulb.Position = new SKPoint(bulb.Position.X * scaleX, bulb.Position.Y * scaleY);
                }

                // 更新渲染缓存位置
                foreach (var cached in _cachedBulbs.Values)
                {
                    if (cached != null)
                    {
                        // Cached entries take a position only when created, so existing entries
                        // need the same scale applied here.
                        cached.Position = new SKPoint(cached.Position.X * scaleX, cached.Position.Y * scaleY);
                    }
                }

                // Updated only after a rescale, so changes smaller than the one-unit tolerance add
                // up until together they exceed it.
                _previousWidth = width;
                _previousHeight = height;
            }
        }

        /// <summary>
        /// 渲染电线，作为带有淡入支持的波浪形线
        /// </summary>
        private void RenderWires(SKCanvas canvas, float visibility)
        {
            // 如果可见性非常低，使用淡线
            if (visibility < 0.3f)
            {
                // Alpha is 150 × visibility, so below visibility 0.3 it stays under 45. The
                // paint's colour is overwritten on every frame.
                _wirePaintFaded.Color = _wirePaintFaded.Color.WithAlpha((byte)(visibility * 150));
                DrawGarlandWires(canvas, _wirePaintFaded);
            }
            else
            {
                // Alpha is 255 × visibility, with the byte cast truncating: visibility 0.5 gives
                // 127.
                _wirePaint.Color = _wirePaint.Color.WithAlpha((byte)(visibility * 255));
                DrawGarlandWires(canvas, _wirePaint);
            }
        }

        /// <summary>
        /// 按配置绘制上、左、右边的电线
        /// </summary>
        private void DrawGarlandWires(SKCanvas canvas, SKPaint paint)
        {
            // 在更靠近边缘的位置绘制电线
            if (_config.OnTop)
            {
                // The top wire spans the full current width, 20 units below the top edge.
                DrawWavyWire(canvas, 0, 20, _currentWidth, 20, false, paint);
            }

            if (_config.OnLeft)
            {
                // Side wires are inset 40 units from their edge and run from y 60 down to 40 units
                // above the bottom.
                DrawWavyWire(canvas, 40, 60, 40, _currentHeight - 40, true, paint);
            }

            if (_config.OnRight)
            {
                DrawWavyWire(canvas, _currentWidth - 40, 60, _currentWidth - 40, _currentHeight - 40, true, paint);
            }
        }

        /// <summary>
        /// 绘制一条波浪形电线
        /// </summary>
        private void DrawWavyWire(SKCanvas canvas, float startX, float startY, float endX, float endY, bool isVertical, SKPaint paint)
        {
            using (var path = new SKPath())
            {
                // Uses at least 20 segments, and one per bulb when there are more bulbs than that.
                int pointsPerLine = Math.Max(20, _config.BulbCount);
                float amplitude = (float)_config.WaveAmplitude;
                int waveCount = _config.WaveCount;

                // 生成波浪路径
                path.MoveTo(startX, startY);

                for (int i = 1; i <= pointsPerLine; i++)
                {
                    // t runs from 1/n to 1, so the last point lands exactly on the end coordinate
                    // along the wire's axis.
                    float t = i / (float)pointsPerLine;

                    // 应用波浪
                    float wave = (float)Math.Sin(t * (float)Math.PI * 2 * waveCount) * amplitude;

                    float x, y;
                    if (isVertical)
                    {
                        // A vertical wire oscillates in X around startX; endX is not read on this
                        // branch.
                        x = startX + wave;
                        y = startY + t * (endY - startY);
                    }
                    else
                    {
                        x = startX + t * (endX - startX);
                        // A horizontal wire oscillates in Y around startY. With waveCount 3, the
                        // sine completes three cycles over the length and returns to 0, so the
                        // wire ends on its baseline.
                        y = startY + wave;
                    }

                    path.LineTo(x, y);
                }

                // 完全绘制波浪形线
                canvas.DrawPath(path, paint);
            }
        }

        /// <summary>
        /// 按光晕强度分组绘制缓存的灯泡
        /// </summary>
        private void RenderCachedBulbs(SKCanvas canvas, float visibility)
        {
            // 按强度分组灯泡以获得更好的缓存
            var groupedBulbs = _cachedBulbs.Values
                .Where(b => b.GlowIntensity > 0.01f)
                .GroupBy(b => GetIntensityGroup(b.GlowIntensity))
                .OrderBy(g => g.Key); // 按强度顺序渲染

            // Groups run in ascending order, so brighter bulbs are drawn later and overlap dimmer
            // ones. Bulbs with glow at or below 0.01 were filtered out above.
            foreach (var group in groupedBulbs)
            {
                foreach (var bulb in group)
                {
                    RenderSingleBulb(canvas, bulb, visibility);
                }
            }
        }

        /// <summary>
        /// 渲染单个灯泡及其光晕
        /// 同时考虑可见性和灯泡亮度
        /// </summary>
        private void RenderSingleBulb(SKCanvas canvas, CachedBulbRender bulb, float visibility)
        {
            // 可见性系数（10-120%）
            float visibilityFactor = Math.Max(0.1f, visibility * 1.2f);

            // 计算最终亮度
            float finalBrightness = bulb.GlowIntensity * visibilityFactor * bulb.BaseGlowIntensity * 1.3f; // 增加 30% 亮度以更明显

            // 限制最小亮度
            float minBrightness = 0.15f; // 基础最小亮度
            // Floors brightness at 0.15, so every bulb that reaches this point keeps at least a
            // faint glow. Example: visibility 0.5 gives a factor of 0.6, and glow 0.5 with base 1
            // gives 0.5 × 0.6 × 1 × 1.3 = 0.39.
            finalBrightness = Math.Max(minBrightness, finalBrightness);

            if (finalBrightness < minBrightness)
                return;

            // 绘制光晕
            float glowSize = (float)_config.BulbSize * (float)_config.GlowSizeMultiplier;
            float scaledIntensity = finalBrightness * 1.2f; // 增强光晕效果更明显
            // The intensity passed to the cache is capped at 1; the 0.39 from the example becomes
            // 0.468.
            var glowBitmap = _textureCache.GetGlowTexture(glowSize, Math.Min(1.0f, scaledIntensity), bulb.Color);

            // 获取灯泡纹理
            float bulbBrightness = Math.Max(0.5f, bulb.CurrentBrightness) * 1.2f; // 增加灯泡亮度
            // Current brightness is floored at 0.5 and then multiplied by 1.2, so the bulb texture
            // gets at least finalBrightness × 0.6, capped at 1.
            var bulbTexture = _textureCache.GetBulbTexture((float)_config.BulbSize, Math.Min(1.0f, finalBrightness * bulbBrightness));

            // 绘制光晕（以灯泡中心为基准）
            if (glowBitmap != null)
            {
                float glowOffset = glowSize / 2;
                // Centres the glow on the bulb by offsetting half the requested glow size. The
                // glow is drawn before the bulb, so the bulb covers its centre.
                canvas.DrawBitmap(glowBitmap, bulb.Position.X - glowOffset, bulb.Position.Y - glowOffset);
            }

            // 绘制灯泡（以灯泡中心为基准）
            if (bulbTexture != null)
            {
                float bulbOffset = (float)_config.BulbSize / 2;
                // Centres the bulb texture by offsetting half the configured bulb size.
                canvas.DrawBitmap(bulbTexture, bulb.Position.X - bulbOffset, bulb.Position.Y - bulbOffset);
            }
        }

        /// <summary>
        /// 从 AnimatedBulbs 更新渲染缓存
        /// 每帧从 AnimatedBulbs 更新渲染缓存
        /// </summary>
        private void UpdateRenderCache(List<AnimatedBulb> bulbs)
        {
            // Drops cache entries whose index no longer appears among the incoming bulbs. Incoming
            // bulbs with a duplicate index share one entry, and the last one's values win.
            var currentIndexes = new HashSet<int>(bulbs.Select(b => b.Index));
            foreach (var staleIndex in _cachedBulbs.Keys.Where(k => !currentIndexes.Contains(k)).ToList())
                _cachedBulbs.Remove(staleIndex);

            foreach (var bulb in bulbs)
            {
                if (!_cachedBulbs.ContainsKey(bulb.Index))
                {
                    // Position, colour and base values are copied only when an index is first
                    // seen. Later frames refresh only glow and brightness, and positions change
                    // only through UpdateBulbPositions.
                    _cachedBulbs[bulb.Index] = new CachedBulbRender
                    {
                        Position = bulb.Position,
                        Color = bulb.Color,
                        BaseBrightness = bulb.BaseBrightness,
                        BaseGlowIntensity = bulb.BaseGlowIntensity
                    };
                }

                var cached = _cachedBulbs[bulb.Index];
                cached.GlowIntensity = bulb.GlowIntensity;
                cached.CurrentBrightness = bulb.CurrentBrightness;
                cached.NeedsUpdate = true;
            }
        }

        /// <summary>
        /// 根据灯泡的当前强度值分配组范围
        /// 高强度值被分配到高组范围
        /// </summary>
        private int GetIntensityGroup(float intensity)
        {
            // Buckets are: below 0.3 gives 0, below 0.6 gives 1, below 0.9 gives 2, and anything
            // else gives 3. For example, 0.65 falls into group 2.
            if (intensity < 0.3f) return 0;
            if (intensity < 0.6f) return 1;
            if (intensity < 0.9f) return 2;
            return 3;
        }

        /// <summary>
        /// 处理渲染服务释放，清理缓存资源
        /// </summary>
        public void Dispose()
        {
            // Waits for any frame in progress before the paints are disposed and the cache is
            // emptied.
            lock (_renderLock)
            {
                _wirePaint?.Dispose();
                _wirePaintFaded?.Dispose();
                _cachedBulbs.Clear();
            }
        }
    }
}
