/*
 * Tracks snow that builds up in 20-unit columns along the bottom of the canvas, turns each column
 * into a hill outline for drawing, and removes snow on request. AccumulateSnowflake randomly
 * accepts a falling flake, snaps it to a column and appends height offsets to that column's pile;
 * it then recomputes the total and may raise the auto-call event. GetPiles builds fresh copies of
 * the piles, each with a height and a contour. The contour shape (dome, medium or complex) is
 * chosen by offset count and then smoothed against neighbouring points. ClearPilesInRange removes
 * whole piles, and ClearPilesInSnowBallRange removes whole piles or part of their offsets.
 * Initialize must run before accumulating snow or calling GetPiles, since both read the
 * configuration it stores.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Most.NewYearAnimation.Config;
using Most.NewYearAnimation.Services.Core.DTO;
using Most.NewYearAnimation.Services.Core.Interfaces;
using Vector2 = Most.NewYearAnimation.Services.Core.DTO.Vector2;

namespace Most.NewYearAnimation.Services.SnowPiles
{
    /// <summary>
    /// 雪堆服务实现
    /// 管理雪堆下落的完整生命周期：初始化、数据跟踪、视觉反馈触发、清理
    /// 与工具系统完全解耦
    /// </summary>
    public class SnowPileService : ISnowPileService, IDisposable
    {
        /// <summary>
        /// Live piles, at most one per column centre. GetPiles returns copies, but each copy shares
        /// its offsets list with the live pile.
        /// </summary>
        private readonly List<SnowPileData> _piles = new List<SnowPileData>();  // 雪堆数据列表
        /// <summary>
        /// Shared generator for flake acceptance, new-pile seeds and clear factors. Offset noise
        /// and contour noise use separate generators with fixed seeds.
        /// </summary>
        private readonly Random _random = new Random();  // 随机数生成器
        /// <summary>
        /// Null until Initialize runs; AccumulateSnowflake and GetPiles read it.
        /// </summary>
        private SnowAnimationConfig _config;  // 雪堆动画配置
        /// <summary>
        /// Cached total, so TotalSnowCountChanged fires only when the recomputed value differs from
        /// it.
        /// </summary>
        private int _totalSnowCount;  // 总积雪数量
        private bool _isDisposed;  // 是否已释放

        /// <summary>
        /// Total at which the auto-call event fires; Initialize overwrites this default with the
        /// configured value.
        /// </summary>
        public double AutoCallThreshold { get; set; } = 280.0;

        /// <summary>
        /// 雪堆间距
        /// </summary>
        private const double PILE_SPACING = 20.0;

        /// <summary>
        /// 基础雪堆宽度
        /// </summary>
        private const double PILE_BASE_WIDTH = 60.0;

        /// <summary>
        /// 高度系数：每个雪花的高度增量
        /// </summary>
        private const double PILE_HEIGHT_SCALE = 1.8;

        /// <summary>
        /// 高度波动变化
        /// </summary>
        private const double MAX_HEIGHT_FLUCTUATION = 0.3;

        /// <summary>
        /// 基础圆滑度
        /// </summary>
        private const double BASE_SMOOTHNESS = 0.7;

        /// <summary>
        /// 显示细节所需的最小雪花数
        /// </summary>
        private const double MIN_SNOW_FOR_DETAILS = 10.0;

        /// <summary>
        /// 最大高度比例
        /// </summary>
        private const double MAX_HEIGHT_RATIO = 2.0 / 3.0;

        /// <summary>
        /// 总雪花数量
        /// </summary>
        public int TotalSnowCount => _totalSnowCount;

        /// <summary>
        /// 雪堆变化事件
        /// </summary>
        public event Action<int> TotalSnowCountChanged;

        /// <summary>
        /// 请求自动召唤铲雪机事件
        /// </summary>
        public event Action<double> AutoCallSnowplowRequested;

        /// <summary>
        /// 初始化雪堆系统
        /// </summary>
        /// <param name="config">雪堆配置</param>
        public void Initialize(SnowAnimationConfig config)
        {
            _config = config ?? throw new ArgumentNullException(nameof(config));
            AutoCallThreshold = config.AutoCallMachineThreshold;
            // Removes any existing piles and reports a total of 0 to subscribers.
            ClearAll();
        }

        /// <summary>
        /// 从指定位置清除雪堆
        /// </summary>
        /// <param name="snowBallPosition">清除球中心位置</param>
        /// <param name="snowBallRadius">清除半径</param>
        public void ClearPilesInSnowBallRange(Vector2 snowBallPosition, float snowBallRadius)
        {
            if (_isDisposed || snowBallRadius <= 0)
                return;

            // Only half the radius counts. A ball of radius 40 at X 100 affects piles whose
            // centres lie in 80..120.
            var effectiveRadius = snowBallRadius - snowBallRadius / 2;
            float radiussMinX = snowBallPosition.X - effectiveRadius;
            float radiussMaxX = snowBallPosition.X + effectiveRadius;
            var hasChanges = false;
            // Iterates backwards so RemoveAt does not shift piles that have not been visited yet.
            for (var i = _piles.Count - 1; i >= 0; i--)
            {
                var pile = _piles[i];

                // 检查雪堆是否在中心周围
                if (pile.CenterX >= radiussMinX && pile.CenterX <= radiussMaxX)
                {
                    // 计算清除的雪量
                    float distance = Math.Abs((float)pile.CenterX - snowBallPosition.X);
                    // Piles inside the range always get a factor of at least 0.1 here, because
                    // their distance never exceeds the effective radius.
                    float clearFactor = CalculateClearFactor(distance, effectiveRadius);

                    // 删除多个雪花
                    if (pile.SnowflakeOffsetsY.Count > 0)
                    {
                        int remove = (int)(pile.SnowflakeOffsetsY.Count * clearFactor);
                        // For example, 50 offsets with factor 0.85 removes 42. At least one offset
                        // and at most all of them are removed.
                        remove = Math.Max(1, Math.Min(pile.SnowflakeOffsetsY.Count, remove));

                        // Removes from the end, so the most recently added offsets go first.
                        pile.SnowflakeOffsetsY.RemoveRange(pile.SnowflakeOffsetsY.Count - remove, remove);
                        hasChanges = true;

                        // 如果雪堆很小，直接清除
                        if (pile.SnowflakeOffsetsY.Count <= 3)
                        {
                            // A pile left with three or fewer offsets is dropped entirely.
                            _piles.RemoveAt(i);
                        }
                    }
                }
            }

            if (hasChanges)
            {
                // Recomputes the total; its event fires only if the count in tens actually
                // changes.
                UpdateTotalSnowCount();
            }
        }

        /// <summary>
        /// 计算清除系数
        /// </summary>
        /// <param name="distance">与雪球中心的距离</param>
        /// <param name="effectiveRadius">半径</param>
        /// <returns>清除系数 (0-1)</returns>
        private float CalculateClearFactor(float distance, float effectiveRadius)
        {
            // 靠近中心的区域清雪更多
            if (distance <= effectiveRadius * 0.3f)
            {
                // The inner 30% of the radius removes 80–100% of a pile's offsets; the middle band
                // removes 40–70% and the outer band 10–30%, each picked at random.
                return 0.8f + (float)_random.NextDouble() * 0.2f;
            }
            else if (distance <= effectiveRadius * 0.6f)
            {
                return 0.4f + (float)_random.NextDouble() * 0.3f;
            }
            else if (distance <= effectiveRadius)
            {
                return 0.1f + (float)_random.NextDouble() * 0.2f;
            }

            // Distances beyond the effective radius give 0.
            return 0.0f;
        }

        /// <summary>
        /// 清除指定范围内的雪堆
        /// </summary>
        /// <param name="startX">开始 X 坐标</param>
        /// <param name="endX">结束 X 坐标</param>
        public void ClearPilesInRange(double startX, double endX)
        {
            if (_isDisposed)
                return;

            // 从后往前遍历，方便删除
            for (var i = _piles.Count - 1; i >= 0; i--)
            {
                // Bounds are inclusive, and matching piles are removed whole regardless of size.
                if (_piles[i].CenterX >= startX && _piles[i].CenterX <= endX)
                {
                    _piles.RemoveAt(i);
                }
            }

            // Runs unconditionally; the event still fires only on a change.
            UpdateTotalSnowCount();
        }

        /// <summary>
        /// 将雪花添加到雪堆
        /// </summary>
        /// <param name="snowflake">雪花数据</param>
        /// <param name="canvasWidth">画布宽度</param>
        /// <param name="canvasHeight">画布高度</param>
        public void AccumulateSnowflake(SnowflakeData snowflake, double canvasWidth, double canvasHeight)
        {
            // After this check, a flake is kept with probability SnowAccumulationRate. Its X is
            // then snapped to a column centre: X 47 gives (int)2.35 = 2, so the centre is 50.
            if (_isDisposed)
                return;

            // 根据概率决定是否添加到积雪
            if (_random.NextDouble() > _config.SnowAccumulationRate)
                return;

            // 将 X 坐标对齐到雪堆网格
            double centerX = (int)(snowflake.X / PILE_SPACING) * PILE_SPACING + (PILE_SPACING / 2);

            // 计算积雪线
            double baseY = canvasHeight - _config.SnowAccumulationLineHeight;

            // 查找或创建雪堆数据
            var pileData = FindOrCreatePileData(centerX, baseY);

            // 堆叠过高时不再积累
            if (pileData.SnowflakeOffsetsY.Count >= 200)
                return;

            // 添加多个雪花以创建更大的堆
            const int flakesToAdd = 3;
            // Adds three offsets per accepted flake. Piles at 200 or more are skipped above, so a
            // pile ends with at most 202 offsets.
            for (int i = 0; i < flakesToAdd && pileData.SnowflakeOffsetsY.Count < 500; i++)
            {
                AddSnowflakeToPile(pileData, snowflake, canvasHeight);
            }

            UpdateTotalSnowCount();
            // Runs after the total is refreshed, so it compares against the new total.
            CheckAutoCallThreshold();
        }
        /// <summary>
        /// 查找或初始化积雪数据
        /// </summary>
        /// <param name="centerX">中心 X 坐标</param>
        /// <param name="baseY">基础 Y 坐标</param>
        /// <returns>雪堆数据</returns>
        private SnowPileData FindOrCreatePileData(double centerX, double baseY)
        {
            // 查找已存在的雪堆
            var existingPile = _piles.FirstOrDefault(p => Math.Abs(p.CenterX - centerX) < PILE_SPACING / 2);
            // Centres are always snapped to the same grid, so a match within half the spacing
            // means the same column.
            if (existingPile != null)
            {
                existingPile.CenterX = centerX;
                // The base line follows the canvas height passed in each time the pile grows.
                existingPile.BaseY = baseY;
                return existingPile;
            }
            // 创建新雪堆
            var newPile = new SnowPileData
            {
                CenterX = centerX,
                BaseY = baseY,
                SnowflakeOffsetsY = new List<float>(),
                RandomSeed = _random.Next(),
                ShapeSeed = _random.NextDouble() * 1000,
                // 峰值位置的随机偏移
                PeakOffset = (_random.NextDouble() - 0.5) * MAX_HEIGHT_FLUCTUATION,  
                // 基础粗糙度
                Roughness = MAX_HEIGHT_FLUCTUATION + _random.NextDouble() * 0.4, 
                // 基础平滑度
                Smoothness = BASE_SMOOTHNESS + (_random.NextDouble() - 0.5) * MAX_HEIGHT_FLUCTUATION  
            };

            // The new pile's seeds fix its shape. RandomSeed drives contour noise and offset
            // noise, and ShapeSeed shifts the sine phases.
            _piles.Add(newPile);
            return newPile;
        }

        /// <summary>
        /// 向雪堆添加积雪以创建更大的堆。
        /// 每个积累的雪花使堆更高并更丰富，为雪堆添加随机的峰和波动。
        /// </summary>
        /// <param name="pileData">雪堆数据</param>
        /// <param name="snowflake">添加的雪花</param>
        /// <param name="canvasHeight">画布高度</param>
        private void AddSnowflakeToPile(SnowPileData pileData,
                                       SnowflakeData snowflake, double canvasHeight)
        {
            // Seeded from the pile's seed plus its current count, so the offset added at a given
            // count is the same for that pile every time.
            var pileRandom = new Random(pileData.RandomSeed + pileData.SnowflakeOffsetsY.Count);

            // 计算高度倍增器以增加随机性（创建山峰和波谷）
            float heightMultiplier = CalculateHeightMultiplier(pileData, pileRandom);

            // 当堆積积累时增加高度
            float snowflakeYOffset = pileData.SnowflakeOffsetsY.Count * (float)PILE_HEIGHT_SCALE * heightMultiplier;

            // 添加新的积雪（带有变化的高度）
            pileData.SnowflakeOffsetsY.Add(snowflakeYOffset);
        }

        /// <summary>
        /// 计算积雪的高度倍增器以提供随机性
        /// </summary>
        private float CalculateHeightMultiplier(SnowPileData pileData, Random random)
        {
            // 获取当前积雪计数以确定位置
            int position = pileData.SnowflakeOffsetsY.Count;

            // 对于小雪堆，保持高度相对不变
            if (position < MIN_SNOW_FOR_DETAILS)
                return 1.0f;

            // 使用正弦波以及位置信息来创建更自然的高度变化
            double heightVariation = Math.Sin(position * 0.1 + pileData.ShapeSeed) * MAX_HEIGHT_FLUCTUATION * pileData.Roughness;

            // 添加一些噪声以区分高度和创造自然感
            double noise = (random.NextDouble() - 0.5) * 0.2 * pileData.Roughness;

            // 计算最终倍增器
            float multiplier = (float)(1.0 + heightVariation + noise);

            // Below 10 offsets the multiplier is 1, so the offset added at count 5 is 5 × 1.8 = 9.
            // From count 10 on, a sine of the count shifted by ShapeSeed, plus noise of up to ±0.1
            // × Roughness, varies the multiplier.
            return multiplier;
        }

        /// <summary>
        /// 获取带轮廓点的雪堆列表
        /// </summary>
        /// <param name="canvasHeight">画布高度</param>
        /// <returns>带轮廓点的雪堆列表</returns>
        public IReadOnlyList<SnowPileData> GetPiles(double canvasHeight)
        {
            if (_isDisposed)
                return Array.Empty<SnowPileData>();

            // Every returned pile uses the base line from the height passed here, not its stored
            // BaseY.
            double baseY = canvasHeight - _config.SnowAccumulationLineHeight;
            var result = new List<SnowPileData>();

            foreach (var pile in _piles)
            {
                // 跳过没有积雪的雪堆
                if (pile.SnowflakeOffsetsY.Count == 0)
                    continue;

                // 计算雪堆的最终高度
                float totalHeight = (float)(pile.SnowflakeOffsetsY.Count * PILE_HEIGHT_SCALE * 0.5) * (2.0f / 3.0f);

                // 创建具有计算高度的本地新副本
                var pileWithHeight = new SnowPileData
                {
                    CenterX = pile.CenterX,
                    BaseY = baseY,
                    SnowCount = pile.SnowflakeOffsetsY.Count,
                    RandomSeed = pile.RandomSeed,
                    Height = totalHeight,
                    SnowflakeOffsetsY = pile.SnowflakeOffsetsY,       // 共享偏移列表
                    ShapeSeed = pile.ShapeSeed,
                    PeakOffset = pile.PeakOffset,
                    Roughness = pile.Roughness,
                    Smoothness = pile.Smoothness,
                    MaxHeightRatio = MAX_HEIGHT_RATIO                 // 最大高度比例为 2/3
                };

                // 使用修改后的数据生成轮廓点
                pileWithHeight.ContourPoints = GenerateHillContour(pileWithHeight);
                // Height is the offset count × 0.6 (1.8 × 0.5 × 2/3), so 30 offsets give 18. The
                // copy shares its offsets list with the live pile, so later clears change it too.
                result.Add(pileWithHeight);
            }

            // A new list on each call; the stored pile objects themselves are not returned.
            return result;
        }

        /// <summary>
        /// 使用具有随机高度变化的多点算法生成更大的雪堆形状
        /// </summary>
        private List<Core.DTO.Vector2> GenerateHillContour(SnowPileData pileData)
        {
            var points = new List<Core.DTO.Vector2>();
            // Seeding with RandomSeed means repeated calls on an unchanged pile produce the same
            // widths, noise and outline.
            var random = new Random(pileData.RandomSeed);

            // 基于雪花数量确定形状复杂性
            int snowCount = pileData.SnowflakeOffsetsY.Count;

            // Shape is chosen by offset count: under 5 gives a dome, 5–19 a medium hill, and 20 or
            // more a complex hill.
            if (snowCount < 5)
            {
                // 小雪堆：简单穹顶形状来创建积雪效果
                GenerateDomeHill(pileData, points, random);
            }
            else if (snowCount < 20)
            {
                // 中雪堆：中等复杂性
                GenerateMediumHill(pileData, points, random);
            }
            else
            {
                // 大雪堆：复杂形状
                GenerateComplexHill(pileData, points, random);
            }

            // 应用平滑处理
            return SmoothContour(points, pileData.Smoothness, random);
        }

        /// <summary>
        /// 小雪堆生成穹顶形状
        /// </summary>
        private void GenerateDomeHill(SnowPileData pileData, List<Core.DTO.Vector2> points, Random random)
        {
            // Width ranges from 36 to 84 units.
            double baseWidth = PILE_BASE_WIDTH * (0.6 + random.NextDouble() * 0.8); // 60% 到 140% 变化
            // Peak height is Height × 0.7 × 2/3. For example, 4 offsets give Height 2.4, so the
            // peak is about 1.12.
            double maxHeight = pileData.Height * BASE_SMOOTHNESS * (2.0f / 3.0f);  // 最大高度限制

            // 从左往后扫描，使用正弦曲线并加入随机变化
            int segments = 16;
            // The contour starts and ends on the base line at either side of the width, with 16
            // sine samples between. The last sample sits at the right base point plus noise.
            points.Add(new Core.DTO.Vector2((float)(pileData.CenterX - baseWidth / 2), (float)pileData.BaseY));

            for (int i = 1; i <= segments; i++)
            {
                double t = (double)i / segments;
                double angle = t * Math.PI; // 0 到 π

                double x = pileData.CenterX - baseWidth / 2 + baseWidth * t;
                // Screen Y grows downward, so subtracting raises the hill.
                double y = pileData.BaseY - maxHeight * Math.Sin(angle);

                // 加入一些小的随机变化以增加自然感
                double variation = (random.NextDouble() - 0.5) * 3; // ±1.5 像素变化
                y += (float)variation;

                points.Add(new Core.DTO.Vector2((float)x, (float)y));
            }

            points.Add(new Core.DTO.Vector2((float)(pileData.CenterX + baseWidth / 2), (float)pileData.BaseY));
        }

        /// <summary>
        /// 中雪堆生成中等复杂形状
        /// </summary>
        private void GenerateMediumHill(SnowPileData pileData, List<Core.DTO.Vector2> points, Random random)
        {
            // Width ranges from 42 to 78 units.
            double baseWidth = PILE_BASE_WIDTH * (BASE_SMOOTHNESS + random.NextDouble() * 0.6);
            float maxHeight = pileData.Height * (2.0f / 3.0f);

            points.Add(new Core.DTO.Vector2((float)(pileData.CenterX - baseWidth / 2), (float)pileData.BaseY));

            // 使用多个峰
            int peakCount = 7;
            // Eight samples from t 0 to 1 inclusive, which with the two base endpoints gives 10
            // contour points.
            for (int i = 0; i <= peakCount; i++)
            {
                double t = (double)i / peakCount;
                double x = pileData.CenterX - baseWidth / 2 + baseWidth * t;

                // 计算基础高度
                double y = 0;

                // 主正弦波形状
                double mainShape = Math.Sin(t * Math.PI) * maxHeight;
                y += mainShape * BASE_SMOOTHNESS;

                // 加入较小的变化波以创建小丘
                if (i > 0 && i < peakCount)
                {
                    // Only interior samples get this three-half-cycle ripple, scaled by Roughness.
                    double variation = Math.Sin(t * Math.PI * 3 + pileData.ShapeSeed) * maxHeight * 0.2;
                    y += variation * pileData.Roughness;
                }

                // 加入峰偏移以创建主峰
                if (Math.Abs(t - 0.5 - pileData.PeakOffset) < 0.15)
                {
                    // Samples within 0.15 of the shifted peak centre (0.5 + PeakOffset) get an
                    // extra 0.1 × maxHeight.
                    y += maxHeight * 0.15 * (MAX_HEIGHT_RATIO);
                }
                y = pileData.BaseY - (float)y;

                // 加入随机噪声
                double noise = (random.NextDouble() - 0.5) * 5 * pileData.Roughness;
                // Adds noise of up to ±2.5 × Roughness units.
                y += (float)noise;

                points.Add(new Core.DTO.Vector2((float)x, (float)y));
            }

            points.Add(new Core.DTO.Vector2((float)(pileData.CenterX + baseWidth / 2), (float)pileData.BaseY));
        }

        /// <summary>
        /// 大雪堆生成复杂形状
        /// </summary>
        private void GenerateComplexHill(SnowPileData pileData, List<Core.DTO.Vector2> points, Random random)
        {
            // Width ranges from 48 to 72 units.
            double baseWidth = PILE_BASE_WIDTH * (0.8 + random.NextDouble() * 0.4);
            float maxHeight = pileData.Height * (2.0f / 3.0f);

            // 更多分析点以获得更平滑的形状
            int segments = Math.Min(12, pileData.SnowflakeOffsetsY.Count / 4);
            // Segments equal offsets / 4, kept between 4 and 12; 24 offsets give 6, and 48 or more
            // give 12.
            if (segments < 4) segments = 4;

            points.Add(new Core.DTO.Vector2((float)(pileData.CenterX - baseWidth / 2), (float)pileData.BaseY));

            for (int i = 0; i <= segments; i++)
            {
                double t = (double)i / segments;
                double x = pileData.CenterX - baseWidth / 2 + baseWidth * t;

                // 使用多个层的变化（幅度减半以使整体更平坦）
                double y = CalculateMultiLayerHeight(t, pileData, maxHeight);

                // 结合积雪偏移量（关键：使用偏移量数；堆积时高度增长）
                if (pileData.SnowflakeOffsetsY.Count > 0)
                {
                    // Maps t onto the offsets list. With 40 offsets, t 0.5 reads index (int)(0.5 ×
                    // 39) = 19, and the clamp keeps t 1 inside the list.
                    int index = (int)(t * (pileData.SnowflakeOffsetsY.Count - 1));
                    index = Math.Min(index, pileData.SnowflakeOffsetsY.Count - 1);

                    float offset = pileData.SnowflakeOffsetsY[index];
                    // The sampled offset, scaled by 2/3 and then by 0.3, raises this sample.
                    // Offsets grow with their index, so the right side tends to stand higher.
                    offset = offset * (2.0f / 3.0f);

                    // 遍历偏移量施加对高度的影响
                    y += offset * MAX_HEIGHT_FLUCTUATION;
                }

                y = pileData.BaseY - (float)y;

                // 边缘平滑的随机噪声（边缘处噪声更小）
                double edgeFactor = 1.0 - Math.Abs(t - 0.5) * 1.5;
                // The edge factor is 1 at the centre and 0.25 at the ends, with a floor of 0.2.
                // Noise is up to ±4 × Roughness × that factor.
                edgeFactor = Math.Max(0.2, edgeFactor);
                double noise = (random.NextDouble() - 0.5) * 8 * pileData.Roughness * edgeFactor;
                y += (float)noise;

                points.Add(new Core.DTO.Vector2((float)x, (float)y));
            }

            points.Add(new Core.DTO.Vector2((float)(pileData.CenterX + baseWidth / 2), (float)pileData.BaseY));
        }

        /// <summary>
        /// 计算多层高度变化
        /// </summary>
        private double CalculateMultiLayerHeight(double t, SnowPileData pileData, double maxHeight)
        {
            double height = 0;

            // 层1：主形状（幅度降低）
            double layer1 = Math.Sin(t * Math.PI) * maxHeight;
            // The base arch contributes 0.6 × maxHeight at the middle.
            height += layer1 * 0.6;

            // 层2：中等频率变化（幅度减半）
            double layer2 = Math.Sin(t * Math.PI * 2.5 + pileData.ShapeSeed * 0.5) * maxHeight * 0.25;
            // A ripple of 2.5 half-cycles, scaled by Roughness and 0.7.
            height += layer2 * pileData.Roughness * BASE_SMOOTHNESS;

            // 层3：高频细节（仅在大雪堆显示，幅度减小）
            if (pileData.SnowflakeOffsetsY.Count > MIN_SNOW_FOR_DETAILS)
            {
                // Only piles with more than 10 offsets get this five-half-cycle detail layer.
                double layer3 = Math.Sin(t * Math.PI * 5.0 + pileData.ShapeSeed * 0.8) * maxHeight * 0.15;
                height += layer3 * pileData.Roughness * 0.5;
            }

            // 峰偏移影响
            double peakDistance = Math.Abs(t - 0.5 - pileData.PeakOffset);
            if (peakDistance < 0.2)
            {
                // A linear bump that peaks at 0.2 × 2/3 ≈ 0.133 × maxHeight at t = 0.5 +
                // PeakOffset and fades to 0 at distance 0.2. For example, distance 0.1 adds about
                // 0.067 × maxHeight.
                double peakInfluence = (1.0 - peakDistance / 0.2) * maxHeight * 0.2 * (MAX_HEIGHT_RATIO);
                height += peakInfluence;
            }

            return height;
        }

        /// <summary>
        /// 平滑轮廓以获得更自然的外观
        /// </summary>
        private List<Core.DTO.Vector2> SmoothContour(List<Core.DTO.Vector2> points, double smoothness, Random random)
        {
            // Fewer than four points, or smoothness at or below 0.1, returns the input list
            // unchanged.
            if (points.Count < 4 || smoothness <= 0.1)
                return points;

            var smoothed = new List<Core.DTO.Vector2> { points[0] };  // 保持起点

            // 在点之间应用拉普拉斯类平滑
            int smoothingRadius = (int)(3 + smoothness * 2);

            // The radius is 3 + 2 × smoothness, truncated. Generated smoothness lies in
            // 0.55..0.85, which always gives a radius of 4.
            for (int i = 1; i < points.Count - 1; i++)
            {
                float sumX = 0;
                float sumY = 0;
                float weightSum = 0;

                // 计算邻近点的加权平均值
                int start = Math.Max(0, i - smoothingRadius);
                int end = Math.Min(points.Count - 1, i + smoothingRadius);

                for (int j = start; j <= end; j++)
                {
                    float weight = 1.0f - (float)Math.Abs(i - j) / smoothingRadius;
                    // Weight falls linearly to 0 at the radius and is then raised to the power 2 −
                    // smoothness. With radius 4 and smoothness 0.7, a neighbour two steps away
                    // weighs 0.5^1.3 ≈ 0.41, and the point itself weighs 1.
                    weight = (float)Math.Pow(weight, 2.0 - smoothness);

                    sumX += points[j].X * weight;
                    sumY += points[j].Y * weight;
                    weightSum += weight;
                }

                // Only Y is replaced by the weighted average; X stays at the original sample
                // position.
                float avgY = sumY / weightSum;

                // 加入随机噪声以保持一些粗糙度
                if (smoothness < 0.8)
                {
                    // Below smoothness 0.8, adds back up to ±1.5 × (1 − smoothness) onto the
                    // averaged Y.
                    double noiseX = (random.NextDouble() - 0.5) * 3 * (1.0 - smoothness);
                    avgY += (float)noiseX;
                }

                smoothed.Add(new Core.DTO.Vector2(points[i].X, avgY));
            }

            // The first and last points pass through unchanged, so the contour still starts and
            // ends on the base line.
            smoothed.Add(points[points.Count - 1]);  // 保持终点
            return smoothed;
        }

        /// <summary>
        /// 更新总积雪数量
        /// </summary>
        private void UpdateTotalSnowCount()
        {
            // Each pile counts in whole tens by integer division, so piles of 25 and 9 offsets
            // contribute 2 and 0.
            var totalCount = _piles.Sum(pile => pile.SnowflakeOffsetsY.Count / 10);

            if (_totalSnowCount != totalCount)
            {
                _totalSnowCount = totalCount;
                TotalSnowCountChanged?.Invoke(_totalSnowCount);
            }
        }

        /// <summary>
        /// 检查是否达到自动召唤阈值
        /// </summary>
        private void CheckAutoCallThreshold()
        {
            // Fires on every accumulation while the total is at or above the threshold, not only
            // when it is first crossed.
            if (_totalSnowCount >= AutoCallThreshold)
            {
                AutoCallSnowplowRequested?.Invoke(AutoCallThreshold);
            }
        }

        /// <summary>
        /// 清除所有积雪
        /// </summary>
        public void ClearAll()
        {
            if (_isDisposed)
                return;

            _piles.Clear();
            _totalSnowCount = 0;
            // Raises the event with 0 even when the total was already 0.
            TotalSnowCountChanged?.Invoke(0);
        }

        /// <summary>
        /// 释放资源
        /// </summary>
        public void Dispose()
        {
            if (_isDisposed)
                return;

            // The flag is set before ClearAll, so ClearAll returns early without raising its
            // event, and the explicit Clear below empties the list.
            _isDisposed = true;
            ClearAll();
            _piles.Clear();
        }
    }
}
