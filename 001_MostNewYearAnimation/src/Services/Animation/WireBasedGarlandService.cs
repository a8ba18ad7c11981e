/*
 * Draws an animated Christmas-light garland: a row of bulbs spaced along a sine-shaped wire,
 * rendered with SkiaSharp inside a WPF panel. StartAsync puts an SKElement into the host panel,
 * builds the wire points and bulbs on the UI dispatcher, then hooks CompositionTarget.Rendering.
 * On each frame the service advances a shared clock, computes target brightness, glow and
 * highlight for the current mode, and eases each bulb toward those targets before invalidating the
 * element. OnPaintSurface draws the wire first, then each bulb's glow, core and highlight in
 * device-scaled coordinates. Resizing the panel rebuilds the wire and moves the bulbs; StopAsync
 * unhooks the events and removes the element, and Dispose calls StopAsync.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using SkiaSharp;
using SkiaSharp.Views.Desktop;
using SkiaSharp.Views.WPF;
using Most.NewYearAnimation.Config;
namespace Most.NewYearAnimation.Services.Animation
{
    /// <summary>
    /// The frame, resize and paint handlers all change the same wire and bulb lists. They arrive as
    /// WPF events on the UI dispatcher, so those changes happen on one thread.
    /// </summary>
    public class WireBasedGarlandService : IWireBasedGarlandService
    {
        private readonly GarlandConfig _config;
        /// <summary>
        /// Gives each bulb a random phase and easing speed, so the timings differ every time the
        /// bulbs are built.
        /// </summary>
        private readonly Random _random = new Random();

        private SKElement _skiaElement;
        private System.Windows.Controls.Panel _hostPanel;
        private bool _isDisposed;
        /// <summary>
        /// Created when the loop starts and cancelled and cleared in StopAsync. Only GetState reads
        /// it, to report IsRunning; the frames themselves come from the Rendering event.
        /// </summary>
        private CancellationTokenSource _animationCts;
        private DateTime _lastUpdateTime;
        /// <summary>
        /// Stays within 0–6. Modes 2–4 share the even/odd pattern, modes 5–6 share the running
        /// wave, and mode 6 also cycles the bulb colours.
        /// </summary>
        private int _currentMode = 0;
        /// <summary>
        /// Seconds summed from frame deltas since the start or the last SetMode. Every time-based
        /// pattern reads this value.
        /// </summary>
        private float _globalTime = 0;
        /// <summary>
        /// Only ever 0 or 1 (set by SetVisible). It multiplies drawing alphas, and a value below
        /// 0.01 skips drawing entirely.
        /// </summary>
        private float _visibility = 1f;
        private bool _isVisible = true;
        /// <summary>
        /// Set by InitializeGarlandAsync or by the first paint, whichever builds the garland first,
        /// so the other does not build it again.
        /// </summary>
        private bool _isInitialized = false;
        private SKColor[] _bulbColors;
        private List<WireBulb> _bulbs = new List<WireBulb>();
        private List<SKPoint> _wirePoints = new List<SKPoint>();
        /// <summary>
        /// Start of the current mode's time slot for auto-cycling. SetMode also resets it.
        /// </summary>
        private DateTime _lastModeSwitch = DateTime.Now;

        public WireBasedGarlandService(GarlandConfig config)
        {
            // The palette is converted once here, so a later change to config.BulbColors does not
            // reach this instance.
            _config = config ?? throw new ArgumentNullException(nameof(config));
            InitializeColors();
        }

        private void InitializeColors()
        {
            // Each config colour supplies R, G, B and A bytes in that order to the SKColor
            // constructor, so alpha is kept.
            _bulbColors = _config.BulbColors
                .Select(c => new SKColor(c.R, c.G, c.B, c.A))
                .ToArray();
        }

        public async Task StartAsync(System.Windows.Controls.Panel hostPanel)
        {
            // Once disposed, the service cannot be restarted.
            if (_isDisposed)
                throw new ObjectDisposedException(nameof(WireBasedGarlandService));

            // A second call while an element exists does nothing, so only one surface and one
            // Rendering subscription are active at a time.
            if (_skiaElement != null)
                return;

            // The steps below must run in this order: the element must exist before the garland
            // reads its size, and the garland must exist before frames start updating bulbs.
            _hostPanel = hostPanel ?? throw new ArgumentNullException(nameof(hostPanel));

            // Создаем SKElement
            await InitializeSkiaElement();

            // Даем время на создание Skia surface
            await Task.Delay(50);

            // Инициализация гирлянды
            await InitializeGarlandAsync();

            // Запускаем анимацию
            StartAnimationLoop();
        }

        private async Task InitializeGarlandAsync()
        {
            // ActualWidth, ActualHeight and the lists are touched on the UI dispatcher, where the
            // frame and paint handlers also run.
            await _hostPanel.Dispatcher.InvokeAsync(() =>
            {
                // Используем размер SKElement, иначе размер хост-панели
                float width = 800;
                // This 800×600 fallback applies only when neither the element nor the panel has
                // been laid out yet.
                float height = 600;

                // The element's size is preferred because the wire is drawn in its coordinate
                // space; the panel size is the next choice.
                if (_skiaElement != null && _skiaElement.ActualWidth > 0 && _skiaElement.ActualHeight > 0)
                {
                    width = (float)_skiaElement.ActualWidth;
                    height = (float)_skiaElement.ActualHeight;
                }
                else if (_hostPanel != null && _hostPanel.ActualWidth > 0 && _hostPanel.ActualHeight > 0)
                {
                    width = (float)_hostPanel.ActualWidth;
                    height = (float)_hostPanel.ActualHeight;
                }

                _bulbs.Clear();
                _wirePoints.Clear();

                GenerateWire(width, height);
                GenerateBulbs();
                // Prevents OnPaintSurface from building the garland a second time from surface
                // pixel sizes.
                _isInitialized = true;

                _skiaElement?.InvalidateVisual();
            });
        }

        private async Task InitializeSkiaElement()
        {
            await _hostPanel.Dispatcher.InvokeAsync(() =>
            {
                // Removes every existing child of the host panel, so the garland element becomes
                // its only child.
                _hostPanel.Children.Clear();

                // With IgnorePixelScaling false, the surface is sized in device pixels;
                // OnPaintSurface scales the canvas back to logical units. Hit testing is off so
                // the overlay does not take mouse input.
                _skiaElement = new SKElement
                {
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch,
                    VerticalAlignment = System.Windows.VerticalAlignment.Stretch,
                    IgnorePixelScaling = false,
                    IsHitTestVisible = false
                };

                _skiaElement.PaintSurface += OnPaintSurface;
                // The PaintSurface handler is attached before the element joins the visual tree,
                // so the first paint is already handled.
                _hostPanel.Children.Add(_skiaElement);

                // Подписываемся на изменение размера
                _hostPanel.SizeChanged += OnHostPanelSizeChanged;
            });
        }

        private void GenerateWire(float width, float height)
        {
            _wirePoints.Clear();

            // Проводная система должна быть полностью видна
            float startX = 0;
            // The wire's centre line sits 5% of the height below the top, and the sine wave swings
            // around it.
            float startY = height * 0.05f; // 5% отступ от верха
            // The wire runs the full width, from x = 0 to x = width.
            float endX = width;

            // Количество точек провода
            int wireSegments = Math.Max(20, _config.BulbCount * 2);

            // Амплитуда и волны
            float amplitude = (float)_config.WaveAmplitude;
            // WaveCount full sine periods span the width, so the wire starts and ends on the
            // centre line.
            int waveCount = _config.WaveCount;

            // The loop runs to wireSegments inclusive, giving wireSegments + 1 points. For
            // example, BulbCount 30 gives 60 segments and 61 points, with the first point at x = 0
            // and the last at x = width.
            for (int i = 0; i <= wireSegments; i++)
            {
                float t = (float)i / wireSegments;
                float x = startX + t * (endX - startX);

                // Синусоидальная волна провода
                float waveY = (float)Math.Sin(t * Math.PI * 2 * waveCount) * amplitude;
                // For example, with amplitude 20, WaveCount 2 and t = 0.125, the angle is π/2, so
                // y = startY + 20.
                float y = startY + waveY;

                _wirePoints.Add(new SKPoint(x, y));
            }
        }

        /// <summary>
        /// Replaces all bulbs, so every bulb gets a new random phase and speed; only the colour
        /// order is repeatable.
        /// </summary>
        private void GenerateBulbs()
        {
            _bulbs.Clear();

            // Without at least two wire points there is nothing to place bulbs on, and the list
            // stays empty.
            if (_wirePoints.Count < 2)
                return;

            // At least two bulbs are created, so the divisor bulbCount - 1 below and in
            // UpdateBulbPositions is never zero.
            int bulbCount = Math.Max(2, _config.BulbCount);

            for (int i = 0; i < bulbCount; i++)
            {
                // t runs evenly from 0 to 1 inclusive. For example, 5 bulbs give t = 0, 0.25, 0.5,
                // 0.75, 1, so the first and last bulbs sit at the wire's ends.
                float t = (float)i / (bulbCount - 1);
                SKPoint bulbPosition = GetPointOnWire(t);

                // Цвет лампочки
                SKColor bulbColor = _bulbColors[i % _bulbColors.Length];

                // PhaseOffset falls in [0, 2π) and TransitionSpeed in [2, 4). IsEven groups bulbs
                // by index for the even/odd modes. The current brightness and glow start at 1 (see
                // WireBulb).
                var bulb = new WireBulb
                {
                    Index = i,
                    Position = bulbPosition,
                    Color = bulbColor,
                    BaseColor = bulbColor,
                    PhaseOffset = (float)(_random.NextDouble() * Math.PI * 2),
                    TransitionSpeed = 2.0f + (float)_random.NextDouble() * 2.0f,
                    BaseBrightness = (float)_config.BulbBrightness,
                    BaseGlowIntensity = (float)_config.GlowIntensity,
                    IsEven = (i % 2 == 0)
                };

                _bulbs.Add(bulb);
            }
        }

        /// <summary>
        /// Interpolates by point index rather than by curve length. For example, with 11 points and
        /// t = 0.37, wireIndex is 3.7, so the result lies 70% of the way from point 3 to point 4.
        /// </summary>
        private SKPoint GetPointOnWire(float t)
        {
            // SKPoint.Empty is (0, 0), so a bulb placed here would sit at the top-left corner.
            if (_wirePoints.Count < 2)
                return SKPoint.Empty;

            float wireIndex = t * (_wirePoints.Count - 1);
            int index1 = (int)Math.Floor(wireIndex);
            // At t = 1, index1 is already the last point; clamping index2 keeps it in range, and
            // localT is 0.
            int index2 = Math.Min(index1 + 1, _wirePoints.Count - 1);
            float localT = wireIndex - index1;

            SKPoint p1 = _wirePoints[index1];
            SKPoint p2 = _wirePoints[index2];

            float x = p1.X + (p2.X - p1.X) * localT;
            float y = p1.Y + (p2.Y - p1.Y) * localT;

            return new SKPoint(x, y);
        }

        /// <summary>
        /// Rebuilds only the geometry. Bulb count, colours, phases and eased values are kept, and
        /// each bulb is moved to the same relative position on the new wire.
        /// </summary>
        private void UpdateBulbPositions(float width, float height)
        {
            // Does nothing until the garland has been built once.
            if (_wirePoints.Count < 2 || _bulbs.Count == 0)
                return;

            // Пересоздаем провод с новыми размерами
            GenerateWire(width, height);

            // Обновляем позиции лампочек
            for (int i = 0; i < _bulbs.Count; i++)
            {
                // Uses the same spacing as GenerateBulbs. The count is at least two, so there is
                // no division by zero.
                float t = (float)i / (_bulbs.Count - 1);
                _bulbs[i].Position = GetPointOnWire(t);
            }
        }

        private void StartAnimationLoop()
        {
            // Resetting the timestamp here keeps the first frame delta from covering the time
            // spent in setup.
            _lastUpdateTime = DateTime.Now;
            _animationCts = new CancellationTokenSource();
            // Rendering is a static WPF event raised once per frame on the UI thread. It keeps
            // this instance referenced until StopAsync removes the handler.
            CompositionTarget.Rendering += OnCompositionTargetRendering;
        }

        private void OnCompositionTargetRendering(object sender, EventArgs e)
        {
            // State is updated first, then the invalidation asks for a paint with the new values.
            UpdateAnimation();
            _skiaElement?.InvalidateVisual();
        }

        private void UpdateAnimation()
        {
            DateTime now = DateTime.Now;
            // The delta is measured with wall-clock time, so a stalled UI thread produces one
            // large step on the next frame.
            double deltaTime = (now - _lastUpdateTime).TotalSeconds;
            _lastUpdateTime = now;

            _globalTime += (float)deltaTime;

            // Автопереключение режимов (каждые N секунд)
            if (_config.AutoCycleModes)
            {
                // Automatic switching does not reset _globalTime, unlike SetMode, so the patterns
                // continue from the running clock.
                if ((now - _lastModeSwitch).TotalSeconds > _config.ModeDurationSeconds)
                {
                    // Steps through modes 0 to 6 and wraps back to 0.
                    _currentMode = (_currentMode + 1) % 7;
                    _lastModeSwitch = now;
                }
            }

            // Обновляем все лампочки
            UpdateBulbsAnimation((float)deltaTime);
        }

        private void UpdateBulbsAnimation(float deltaTime)
        {
            foreach (var bulb in _bulbs)
            {
                UpdateSingleBulb(bulb, deltaTime);
            }
        }

        /// <summary>
        /// Targets must be computed before the easing steps read them. Colour does not depend on
        /// the eased values.
        /// </summary>
        private void UpdateSingleBulb(WireBulb bulb, float deltaTime)
        {
            // 1. Рассчитываем целевые значения
            CalculateTargetValues(bulb, _globalTime);

            // 2. Плавное изменение яркости лампочки
            UpdateBulbBrightness(bulb, deltaTime);

            // 3. Плавное изменение интенсивности свечения
            UpdateGlowIntensity(bulb, deltaTime);
            // 4. Плавное изменение интенсивности блика
            UpdateHighlightIntensity(bulb, deltaTime);
            // 5. Обновление цвета
            UpdateBulbColor(bulb, deltaTime);
        }

        private void CalculateTargetValues(WireBulb bulb, float time)
        {
            float baseVal = CalculateBulbBrightness(bulb, time);
            // A target brightness never goes below 0.3, so a bulb never goes fully dark.
            bulb.TargetBulbBrightness = Math.Max(0.3f, baseVal);

            float glowVal = CalculateGlowIntensity(bulb, time);
            bulb.TargetGlowIntensity = Math.Max(0.0f, glowVal);

            // Расчет цели для блика
            float targetHighlight = 0f;
            // For example, a target of 0.5 gives a highlight target of 0.6, while 0.9 gives 1.08,
            // which is capped to 1. A target of 0.4 or less gives no highlight.
            if (bulb.TargetBulbBrightness > 0.4f) // Блик заметен, когда лампочка ярче 40%
            {
                targetHighlight = Math.Min(1f, bulb.TargetBulbBrightness * 1.2f);
            }
            bulb.TargetHighlightIntensity = targetHighlight;
        }

        /// <summary>
        /// Moves brightness a fraction of the remaining gap each frame. For example, with
        /// TransitionSpeed 3 and a delta of 1/60 s, the step is 0.04 of the gap, so a gap of -0.6
        /// closes by 0.024. Gaps of 0.01 or less snap straight to the target.
        /// </summary>
        private void UpdateBulbBrightness(WireBulb bulb, float deltaTime)
        {
            if (Math.Abs(bulb.BulbBrightness - bulb.TargetBulbBrightness) > 0.01f)
            {
                float diff = bulb.TargetBulbBrightness - bulb.BulbBrightness;

                // Множитель для замедления перехода
                float speedMultiplier = bulb.TransitionSpeed * 0.8f;

                bulb.BulbBrightness += diff * speedMultiplier * deltaTime;
                // The 0.3 lower clamp matches the floor applied to the target.
                bulb.BulbBrightness = Math.Max(0.3f, Math.Min(1f, bulb.BulbBrightness));
            }
            else
            {
                bulb.BulbBrightness = bulb.TargetBulbBrightness;
            }
        }

        /// <summary>
        /// Eases like brightness but 1.5 times faster, and 3 times faster when a glow above 0.1 is
        /// fading toward a target below 0.1, so glows go out quickly.
        /// </summary>
        private void UpdateGlowIntensity(WireBulb bulb, float deltaTime)
        {
            if (Math.Abs(bulb.GlowIntensity - bulb.TargetGlowIntensity) > 0.01f)
            {
                float diff = bulb.TargetGlowIntensity - bulb.GlowIntensity;

                float speedMultiplier = bulb.TransitionSpeed * 1.5f;

                if (bulb.TargetGlowIntensity < 0.1f && bulb.GlowIntensity > 0.1f)
                {
                    // При гашении увеличиваем скорость
                    speedMultiplier *= 2.0f;
                }

                bulb.GlowIntensity += diff * speedMultiplier * deltaTime;
                bulb.GlowIntensity = Math.Max(0f, Math.Min(1f, bulb.GlowIntensity));
            }
            else
            {
                bulb.GlowIntensity = bulb.TargetGlowIntensity;
            }
        }

        /// <summary>
        /// Eases at twice the bulb's TransitionSpeed, so highlights follow brightness changes
        /// faster than the core does.
        /// </summary>
        private void UpdateHighlightIntensity(WireBulb bulb, float deltaTime)
        {
            if (Math.Abs(bulb.HighlightIntensity - bulb.TargetHighlightIntensity) > 0.01f)
            {
                float diff = bulb.TargetHighlightIntensity - bulb.HighlightIntensity;
                float speed = bulb.TransitionSpeed * 2.0f;

                bulb.HighlightIntensity += diff * speed * deltaTime;
                bulb.HighlightIntensity = Math.Max(0f, Math.Min(1f, bulb.HighlightIntensity));
            }
            else
            {
                bulb.HighlightIntensity = bulb.TargetHighlightIntensity;
            }
        }

        private float CalculateBulbBrightness(WireBulb bulb, float time)
        {
            float baseBrightness = bulb.BaseBrightness;

            switch (_currentMode)
            {
                case 0: // Постоянный свет
                    return baseBrightness * 1.0f;

                // smoothWave swings between 0.4 and 1.0; the 0.5 floor flattens the low part, so
                // brightness moves between half and all of its base value.
                case 1: // Плавное мерцание
                    float smoothWave = 0.7f + 0.3f * (float)Math.Sin(
                        time * (float)_config.SmoothBlinkSpeed + bulb.PhaseOffset);
                    return baseBrightness * Math.Max(0.5f, smoothWave);

                case 2: // Четные/нечетные
                case 3:
                case 4:
                    // Modes 2, 3 and 4 use the same brightness pattern; mode 4 is not treated
                    // differently here.
                    return CalculateEvenOddBrightness(bulb, time, baseBrightness);

                case 5: // Бегущая волна
                case 6:
                    return CalculateWaveBrightness(bulb, time, baseBrightness);

                // SetMode's clamp and the modulo in UpdateAnimation keep _currentMode within 0–6,
                // so the shown code does not reach this branch.
                default:
                    return baseBrightness * 0.7f;
            }
        }

        private float CalculateGlowIntensity(WireBulb bulb, float time)
        {
            float baseIntensity = bulb.BaseGlowIntensity;

            switch (_currentMode)
            {
                case 0: // Постоянный свет
                    return baseIntensity * 1.0f;

                case 1: // Плавное мерцание
                    // smoothWave never goes below 0.4, so this glow pulses between 40% and 100% of
                    // its base value, and the 0.0 floor has no effect.
                    float smoothWave = 0.7f + 0.3f * (float)Math.Sin(
                        time * (float)_config.SmoothBlinkSpeed + bulb.PhaseOffset);
                    return baseIntensity * Math.Max(0.0f, smoothWave);

                case 2: // Четные/нечетные
                case 3:
                case 4:
                    return CalculateEvenOddGlow(bulb, time, baseIntensity);

                case 5: // Бегущая волна
                case 6:
                    return CalculateWaveGlow(bulb, time, baseIntensity);

                default:
                    return baseIntensity * 0.7f;
            }
        }

        /// <summary>
        /// A full cycle lasts twice EvenOddCycleDuration. Even bulbs are active in the first half
        /// and odd bulbs in the second. An active bulb rises from 0.7 to 1.0 of its base and back,
        /// and an inactive bulb stays at 0.4. For example, with a duration of 2 and time 5,
        /// cycleTime is 1: even bulbs are at the peak (sin(π/2) = 1), and odd bulbs are at 0.4.
        /// </summary>
        private float CalculateEvenOddBrightness(WireBulb bulb, float time, float baseBrightness)
        {
            float cycleDuration = _config.EvenOddCycleDuration;
            float cycleTime = time % (cycleDuration * 2);

            if ((bulb.IsEven && cycleTime < cycleDuration) ||
                (!bulb.IsEven && cycleTime >= cycleDuration))
            {
                float phase = bulb.IsEven ?
                    (cycleTime / cycleDuration) :
                    ((cycleTime - cycleDuration) / cycleDuration);

                return baseBrightness * (0.7f + 0.3f * (float)Math.Sin(phase * Math.PI));
            }

            return baseBrightness * 0.4f;
        }

        /// <summary>
        /// Uses the same timing as CalculateEvenOddBrightness, but the active group's glow rises
        /// from 0 to full and back to 0 with a sine curve, and the inactive group has no glow.
        /// </summary>
        private float CalculateEvenOddGlow(WireBulb bulb, float time, float baseIntensity)
        {
            float cycleDuration = _config.EvenOddCycleDuration;
            float cycleTime = time % (cycleDuration * 2);

            if ((bulb.IsEven && cycleTime < cycleDuration) ||
                (!bulb.IsEven && cycleTime >= cycleDuration))
            {
                float phase = bulb.IsEven ?
                    (cycleTime / cycleDuration) :
                    ((cycleTime - cycleDuration) / cycleDuration);

                return baseIntensity * (float)Math.Sin(phase * Math.PI);
            }

            return 0f;
        }

        /// <summary>
        /// Treats the row as a loop. The wave's centre moves from 0 to 1 at WaveSpeed cycles per
        /// second, and the distance wraps around, so the wave leaves one end and re-enters at the
        /// other. For example, a bulb at 0.2 with the wave at 0.9 is 0.3 away. With WaveLength 0.5,
        /// influence is 0.4 and brightness is 0.7 of base.
        /// </summary>
        private float CalculateWaveBrightness(WireBulb bulb, float time, float baseBrightness)
        {
            // Math.Max(1, …) keeps the divisor at least 1 even when the list holds fewer than two
            // bulbs.
            float normalizedIndex = (float)bulb.Index / (Math.Max(1, _bulbs.Count - 1));
            float waveSpeed = (float)_config.WaveSpeed;
            float wavePosition = (time * waveSpeed) % 1.0f;

            float distance = Math.Abs(normalizedIndex - wavePosition);
            if (distance > 0.5f) distance = 1.0f - distance;

            float waveLength = (float)_config.WaveLength;
            if (distance <= waveLength)
            {
                float influence = 1.0f - (distance / waveLength);
                return baseBrightness * (0.5f + 0.5f * influence);
            }

            return baseBrightness * 0.4f;
        }

        /// <summary>
        /// Uses the same distance calculation as CalculateWaveBrightness, but glow falls to 0 at
        /// the wave's edge instead of staying at a minimum level.
        /// </summary>
        private float CalculateWaveGlow(WireBulb bulb, float time, float baseIntensity)
        {
            float normalizedIndex = (float)bulb.Index / (Math.Max(1, _bulbs.Count - 1));
            float waveSpeed = (float)_config.WaveSpeed;
            float wavePosition = (time * waveSpeed) % 1.0f;

            float distance = Math.Abs(normalizedIndex - wavePosition);
            if (distance > 0.5f) distance = 1.0f - distance;

            float waveLength = (float)_config.WaveLength;
            if (distance <= waveLength)
            {
                float influence = 1.0f - (distance / waveLength);
                return baseIntensity * influence; // Может быть 0
            }

            return 0f; // Полностью погасшее свечение
        }

        /// <summary>
        /// In mode 6 each bulb steps through the palette. Hue advances 0.5 per second and is offset
        /// by 0.1 per index. For example, with 4 colours, a time of 1 s and Index 3, hue is 0.8 and
        /// the colour index is 3. In every other mode the bulb returns to its assigned colour.
        /// </summary>
        private void UpdateBulbColor(WireBulb bulb, float deltaTime)
        {
            if (_currentMode == 6) // Радужный режим
            {
                float hue = (_globalTime * 0.5f + bulb.Index * 0.1f) % 1.0f;
                int colorIndex = (int)(hue * _bulbColors.Length) % _bulbColors.Length;
                bulb.Color = _bulbColors[colorIndex];
            }
            else
            {
                bulb.Color = bulb.BaseColor;
            }
        }

        /// <summary>
        /// Runs on every invalidation, which happens after each frame update, after a resize and
        /// after the garland is built.
        /// </summary>
        private void OnPaintSurface(object sender, SKPaintSurfaceEventArgs e)
        {
            var canvas = e.Surface.Canvas;
            var info = e.Info;
            // A transparent clear lets the panel's background show through everything except the
            // wire and bulbs.
            canvas.Clear(SKColors.Transparent);

            // Инициализация (первый кадр)
            if (!_isInitialized && info.Width > 0 && info.Height > 0)
            {
                // This path runs only if the garland has not been built yet. Its sizes are surface
                // pixels, whereas the other build paths use the element's layout size.
                InitializeGarlandWithSize(info.Width, info.Height);
                _isInitialized = true;
            }
            // The surface is already cleared, so a hidden garland disappears instead of keeping
            // its last frame.
            if (_visibility < 0.01f || _bulbs.Count == 0)
                return;


            // TransformToDevice holds the ratio of device pixels to WPF units, for example 1.5 at
            // 150% scaling. It falls back to 1 when the element is not connected to a presentation
            // source.
            double scaleX = PresentationSource.FromVisual(_skiaElement)?.CompositionTarget?.TransformToDevice.M11 ?? 1.0;
            double scaleY = PresentationSource.FromVisual(_skiaElement)?.CompositionTarget?.TransformToDevice.M22 ?? 1.0;
            // After scaling, the wire and bulb coordinates, which are in layout units, map onto
            // the pixel-sized surface.
            canvas.Scale((float)scaleX, (float)scaleY);
            float logicalWidth = info.Width / (float)scaleX;
            float logicalHeight = info.Height / (float)scaleY;

            // Сначала рисуем провод
            DrawWire(canvas, logicalWidth);

            // Рисуем все лампочки
            DrawBulbs(canvas);
        }

        /// <summary>
        /// Unlike InitializeGarlandAsync, this method leaves setting _isInitialized to its caller.
        /// </summary>
        private void InitializeGarlandWithSize(float width, float height)
        {
            _bulbs.Clear();
            _wirePoints.Clear();

            GenerateWire(width, height);
            GenerateBulbs();
        }

        /// <summary>
        /// Strokes the wire as one rounded polyline through all points; its alpha is scaled by the
        /// visibility factor.
        /// </summary>
        private void DrawWire(SKCanvas canvas, float width)
        {
            if (_wirePoints.Count < 2)
                return;

            // Рисуем только провод, без лампочек
            using (SKPaint paint = new SKPaint
            {
                Color = new SKColor(
                    _config.WireColor.R,
                    _config.WireColor.G,
                    _config.WireColor.B,
                    (byte)(_config.WireColor.A * _visibility)),
                StrokeWidth = (float)_config.WireThickness,
                Style = SKPaintStyle.Stroke,
                IsAntialias = true,
                StrokeCap = SKStrokeCap.Round,
                StrokeJoin = SKStrokeJoin.Round
            })
            {
                // Создаем путь для провода
                using (var path = new SKPath())
                {
                    // The path starts at the first point and connects each later point in order,
                    // matching the left-to-right order of GenerateWire.
                    path.MoveTo(_wirePoints[0]);

                    for (int i = 1; i < _wirePoints.Count; i++)
                    {
                        path.LineTo(_wirePoints[i]);
                    }

                    canvas.DrawPath(path, paint);
                }
            }
        }

        /// <summary>
        /// Layers are drawn bulb by bulb (glow, core, highlight), so a later bulb's blurred glow
        /// can cover part of an earlier neighbour.
        /// </summary>
        private void DrawBulbs(SKCanvas canvas)
        {
            // Базовый размер лампочки
            float bulbSize = (float)_config.BulbSize;

            // Увеличенный размер для свечения
            float glowSize = bulbSize * (float)_config.GlowSizeMultiplier;

            foreach (var bulb in _bulbs)
            {
                // Рисуем свечение/ореол (под лампочкой)
                if (bulb.GlowIntensity > 0.05f)
                {
                    DrawBulbGlow(canvas, bulb, glowSize);
                }

                // Рисуем саму лампочку
                if (bulb.BulbBrightness > 0.1f)
                {
                    // Eased brightness never goes below 0.3, so in practice the core is drawn for
                    // every bulb.
                    DrawBulbCore(canvas, bulb, bulbSize);
                }
                if (bulb.HighlightIntensity > 0.05f)
                {
                    DrawBulbHighlight(canvas, bulb, bulbSize);
                }
            }
        }

        /// <summary>
        /// HighlightSizeRatio sets a radius, whereas the core's radius is half of bulbSize. A ratio
        /// of 0.5 therefore makes a highlight as large as the bulb. The offsets are fractions of
        /// bulbSize measured from the bulb's centre.
        /// </summary>
        private void DrawBulbHighlight(SKCanvas canvas, WireBulb bulb, float bulbSize)
        {
            if (!_config.EnableHighlight || bulb.HighlightIntensity < 0.05f)
                return;

            // Прозрачность блика
            float highlightAlpha = (float)_config.HighlightOpacity * bulb.HighlightIntensity * _visibility;
            // Highlights whose final alpha is below 0.05 are skipped rather than drawn almost
            // invisibly.
            if (highlightAlpha < 0.05f) return;

            SKColor highlightColor = new SKColor(
                _config.HighlightColor.R,
                _config.HighlightColor.G,
                _config.HighlightColor.B,
                (byte)(highlightAlpha * 255)
            );

            using (var paint = new SKPaint
            {
                Color = highlightColor,
                Style = SKPaintStyle.Fill,
                IsAntialias = true
            })
            {
                // Размер блика
                float highlightSize = bulbSize * (float)_config.HighlightSizeRatio;

                // Позиция блика
                float anchorX = bulb.Position.X + bulbSize * (float)_config.HighlightOffsetX;
                float anchorY = bulb.Position.Y + bulbSize * (float)_config.HighlightOffsetY;

                canvas.DrawCircle(anchorX, anchorY, highlightSize, paint);
            }
        }

        /// <summary>
        /// GlowIntensity already includes BaseGlowIntensity through its target, so the base value
        /// counts twice here. For example, a base of 0.8 with glow eased to 0.8 gives alpha 0.64,
        /// or byte 128. The clamp keeps the alpha byte between 20 and 200.
        /// </summary>
        private void DrawBulbGlow(SKCanvas canvas, WireBulb bulb, float glowSize)
        {
            // Интенсивность свечения с учетом видимости всей гирлянды
            float alpha = bulb.GlowIntensity * bulb.BaseGlowIntensity * _visibility;
            alpha = Math.Max(0.1f, Math.Min(1.0f, alpha));

            using (var paint = new SKPaint
            {
                Color = bulb.Color.WithAlpha((byte)(alpha * 200)),
                Style = SKPaintStyle.Fill,
                IsAntialias = true,
                ImageFilter = SKImageFilter.CreateBlur(glowSize * 0.3f, glowSize * 0.3f)
            })
            {
                // For example, a bulbSize of 10 with a multiplier of 3 gives a 15-unit radius
                // blurred with a sigma of 9, so the glow spreads beyond that circle.
                canvas.DrawCircle(bulb.Position.X, bulb.Position.Y, glowSize * 0.5f, paint);
            }
        }

        /// <summary>
        /// The alpha is clamped to 0.3–1, which maps to bytes 76–255. The dark rim is added only
        /// above 0.5, with its alpha scaled the same way up to 100.
        /// </summary>
        private void DrawBulbCore(SKCanvas canvas, WireBulb bulb, float bulbSize)
        {
            // Яркость лампочки относительно гирлянды
            float alpha = bulb.BulbBrightness * _visibility;
            alpha = Math.Max(0.3f, Math.Min(1.0f, alpha));

            using (var paint = new SKPaint
            {
                Color = bulb.Color.WithAlpha((byte)(alpha * 255)),
                Style = SKPaintStyle.Fill,
                IsAntialias = true
            })
            {
                canvas.DrawCircle(bulb.Position.X, bulb.Position.Y, bulbSize * 0.5f, paint);

                // Ободок лампочки для большего реализма
                if (alpha > 0.5f)
                {
                    using (var strokePaint = new SKPaint
                    {
                        Color = SKColors.Black.WithAlpha((byte)(alpha * 100)),
                        Style = SKPaintStyle.Stroke,
                        StrokeWidth = 1f,
                        IsAntialias = true
                    })
                    {
                        canvas.DrawCircle(bulb.Position.X, bulb.Position.Y, bulbSize * 0.5f, strokePaint);
                    }
                }
            }
        }
        /// <summary>
        /// Reads the element's ActualWidth and ActualHeight rather than the event's new size, so
        /// the wire matches the surface the garland is drawn on.
        /// </summary>
        private void OnHostPanelSizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (_skiaElement == null)
                return;

            // Используем текущий размер SKElement
            float width = (float)_skiaElement.ActualWidth;
            float height = (float)_skiaElement.ActualHeight;

            // Resizing to zero leaves the previous geometry in place.
            if (width > 0 && height > 0)
            {
                // Also runs before the first build, when the guard in UpdateBulbPositions makes it
                // do nothing.
                UpdateBulbPositions(width, height);
                _skiaElement.InvalidateVisual();
            }
        }

        public async Task StopAsync()
        {
            if (_isDisposed || _hostPanel == null)
                return;

            // Cancelling and clearing the token makes GetState report that the garland is not
            // running.
            _animationCts?.Cancel();
            _animationCts?.Dispose();
            _animationCts = null;

            await _hostPanel.Dispatcher.InvokeAsync(() =>
            {
                // Removing the handler from the static Rendering event stops frame updates and
                // releases the service from that event.
                CompositionTarget.Rendering -= OnCompositionTargetRendering;

                if (_hostPanel != null)
                {
                    _hostPanel.SizeChanged -= OnHostPanelSizeChanged;
                }

                if (_skiaElement != null)
                {
                    _skiaElement.PaintSurface -= OnPaintSurface;
                    _hostPanel.Children.Remove(_skiaElement);
                    // Clearing the element lets a later StartAsync create a new surface. The bulbs
                    // are then rebuilt by InitializeGarlandAsync.
                    _skiaElement = null;
                }
            });
        }

        // IGarlandService
        public void SetVisible(bool visible)
        {
            _isVisible = visible;
            // Drawing scales every alpha by _visibility, and a hidden garland is not drawn.
            _visibility = visible ? 1f : 0f;
        }

        /// <summary>
        /// Out-of-range modes are clamped (9 becomes 6, -1 becomes 0). Resetting _globalTime
        /// restarts the new pattern from phase 0 for all bulbs.
        /// </summary>
        public void SetMode(int mode)
        {
            _currentMode = Math.Max(0, Math.Min(6, mode));
            _lastModeSwitch = DateTime.Now;
            _globalTime = 0; // Сбрасываем время для синхронизации
        }

        public GarlandState GetState()
        {
            return new GarlandState
            {
                IsRunning = _animationCts != null && !_animationCts.IsCancellationRequested,
                IsVisible = _isVisible,
                CurrentMode = _currentMode
            };
        }

        // Получение точек провода
        public List<SKPoint> GetWirePoints()
        {
            // Returns the live list, not a copy. Callers see it cleared and refilled on rebuilds
            // and resizes, and any change they make to it affects drawing.
            return _wirePoints;
        }

        public void Dispose()
        {
            if (_isDisposed)
                return;

            // Waits at most one second for StopAsync; after that, the service is marked disposed
            // whether or not the stop has finished.
            StopAsync().Wait(1000);
            _isDisposed = true;

            // Emptying the lists means any list previously returned by GetWirePoints is now empty.
            _bulbs.Clear();
            _wirePoints.Clear();
        }

        /// <summary>
        /// Per-bulb animation state. Base values come from config, Target values are recomputed
        /// each frame, and the current values are eased toward them and used for drawing.
        /// </summary>
        private class WireBulb
        {
            public int Index { get; set; }
            public SKPoint Position { get; set; }
            public SKColor Color { get; set; }
            public SKColor BaseColor { get; set; }
            public float PhaseOffset { get; set; }
            public float TransitionSpeed { get; set; }

            /// <summary>
            /// The current brightness and glow start at 1, so newly built bulbs begin at full
            /// strength and ease toward the mode's targets.
            /// </summary>
            public float BulbBrightness { get; set; } = 1.0f;
            public float GlowIntensity { get; set; } = 1.0f;

            public float TargetBulbBrightness { get; set; } = 1.0f;
            public float TargetGlowIntensity { get; set; } = 1.0f;
            public float CurrentBrightness { get; set; }
            public float BaseBrightness { get; set; }
            public float BaseGlowIntensity { get; set; }
            public bool IsEven { get; set; }

            /// <summary>
            /// The highlight starts at 0 and fades in once brightness targets rise above 0.4.
            /// </summary>
            public float HighlightIntensity { get; set; }
            public float TargetHighlightIntensity { get; set; }
        }
    }
}
