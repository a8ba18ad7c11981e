/*
 * Lays out garland bulbs along up to three wires (top, left, right) and recomputes each bulb's
 * brightness and glow every frame by one of four modes. InitializeSegments must run first: it
 * rebuilds the segment and bulb lists from the configuration and the stored layout size, and
 * restarts the clocks. UpdateAnimation then advances a global clock that drives the waves and a
 * mode clock that drives automatic mode switching. For each bulb it sets a brightness and a glow
 * target, then eases the actual glow toward that target.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using SkiaSharp;
using Most.NewYearAnimation.Config;

namespace Most.NewYearAnimation.Services.Animation
{
    /// <summary>
    /// Расчет анимации лампочек гирлянды: лампочки лежат на проводах сверху, слева и справа
    /// (как их рисует RenderService), яркость и свечение меняются по режиму 0-3.
    /// </summary>
    public class AnimationService : IAnimationService
    {
        /// <summary>
        /// Modes are numbered 0..3. Automatic cycling wraps with this count, and SetMode clamps to
        /// it, so _currentMode stays in that range.
        /// </summary>
        private const int ModeCount = 4;

        private readonly GarlandConfig _config;
        /// <summary>
        /// Gives each bulb its own phase and easing speed when it is created.
        /// </summary>
        private readonly Random _random = new Random();
        /// <summary>
        /// Segments and _bulbs hold the same bulb objects. A change made through a segment is
        /// therefore seen in the flat list that GetAnimatedBulbs returns.
        /// </summary>
        private readonly List<AnimationSegment> _segments = new List<AnimationSegment>();
        private readonly List<AnimatedBulb> _bulbs = new List<AnimatedBulb>();
        /// <summary>
        /// Converted once. Bulbs take these colors in turn by their index across all segments.
        /// </summary>
        private readonly SKColor[] _bulbColors;

        // Размер раскладки. RenderService считает позиции заданными в 800x600 и сам
        // масштабирует их под холст, поэтому раскладка начинается с этого размера.
        private float _width = 800f;
        private float _height = 600f;

        private int _currentMode;
        private bool _isVisible;
        private bool _isRunning;
        /// <summary>
        /// _globalTime drives every wave and cycle. _modeTime only measures how long the current
        /// mode has run.
        /// </summary>
        private float _globalTime;
        private float _modeTime;

        public AnimationService(GarlandConfig config)
        {
            _config = config ?? throw new ArgumentNullException(nameof(config));
            _isVisible = _config.InitiallyVisible;
            _bulbColors = _config.BulbColors
                .Select(c => new SKColor(c.R, c.G, c.B, c.A))
                .ToArray();
        }

        /// <summary>
        /// Each call clears and rebuilds all bulbs, drawing new random phases. Wires are added top,
        /// left, right, and that order sets bulb indices and so colors.
        /// </summary>
        public void InitializeSegments(Panel hostPanel)
        {
            _segments.Clear();
            _bulbs.Clear();

            // Те же провода, что рисует RenderService.DrawGarlandWires
            if (_config.OnTop)
                AddSegment(new SKPoint(0, 20), new SKPoint(_width, 20), false);

            // Side wires run from y 60 to 40 above the bottom, 40 in from their edge.
            if (_config.OnLeft)
                AddSegment(new SKPoint(40, 60), new SKPoint(40, _height - 40), true);

            if (_config.OnRight)
                AddSegment(new SKPoint(_width - 40, 60), new SKPoint(_width - 40, _height - 40), true);

            // Clocks restart so every mode begins from phase zero after a relayout.
            _globalTime = 0;
            _modeTime = 0;
            _isRunning = true;
        }

        private void AddSegment(SKPoint start, SKPoint end, bool isVertical)
        {
            var segment = new AnimationSegment { Start = start, End = end, IsVertical = isVertical };

            // Не меньше двух лампочек: первая и последняя стоят на концах провода
            int bulbCount = Math.Max(2, _config.BulbCount);
            float amplitude = (float)_config.WaveAmplitude;

            // The Math.Max above keeps bulbCount - 1 from being zero. With 5 bulbs, t is 0, 0.25,
            // 0.5, 0.75, 1, so both ends of the wire get a bulb.
            for (int i = 0; i < bulbCount; i++)
            {
                float t = (float)i / (bulbCount - 1);

                // Смещение по синусоиде провода (как в RenderService.DrawWavyWire)
                float wave = (float)Math.Sin(t * Math.PI * 2 * _config.WaveCount) * amplitude;
                // The wave offset is across the wire: a vertical wire shifts X, a horizontal one
                // shifts Y. With WaveCount 2 and t 0.125 the sine is 1, giving the full amplitude.
                SKPoint position = isVertical
                    ? new SKPoint(start.X + wave, start.Y + t * (end.Y - start.Y))
                    : new SKPoint(start.X + t * (end.X - start.X), start.Y + wave);

                // The index counts bulbs already added on earlier wires, so numbering is
                // continuous. With 5 bulbs per wire and 3 colors, the left wire's first bulb has
                // index 5 and takes color 2.
                int index = _bulbs.Count;
                var bulb = new AnimatedBulb
                {
                    Index = index,
                    Position = position,
                    Color = _bulbColors[index % _bulbColors.Length],
                    PhaseOffset = (float)(_random.NextDouble() * Math.PI * 2),
                    TransitionSpeed = 2.0f + (float)_random.NextDouble() * 2.0f,
                    BaseBrightness = (float)_config.BulbBrightness,
                    BaseGlowIntensity = (float)_config.GlowIntensity,
                    CurrentBrightness = (float)_config.BulbBrightness,
                    GlowIntensity = (float)_config.GlowIntensity,
                    TargetIntensity = (float)_config.GlowIntensity
                };

                segment.Bulbs.Add(bulb);
                _bulbs.Add(bulb);
            }

            _segments.Add(segment);
        }

        public void UpdateAnimation(double deltaTime)
        {
            float dt = (float)deltaTime;
            _globalTime += dt;
            _modeTime += dt;

            // Автопереключение режимов
            if (_config.AutoCycleModes && _modeTime > _config.ModeDurationSeconds)
            {
                // At most one switch per call. Time past the duration is dropped because _modeTime
                // restarts at 0.
                _currentMode = (_currentMode + 1) % ModeCount;
                _modeTime = 0;
            }

            foreach (var segment in _segments)
            {
                int count = segment.Bulbs.Count;
                for (int i = 0; i < count; i++)
                {
                    var bulb = segment.Bulbs[i];
                    // Позиция лампочки на своем проводе (0..1) для волны
                    float position = (float)i / Math.Max(1, count - 1);

                    // Brightness has a floor of 0.3: with a base of 0.5, the dark value 0.2 in
                    // mode 2 becomes 0.3.
                    bulb.CurrentBrightness = Math.Max(0.3f, CalculateBrightness(bulb, position));
                    bulb.TargetIntensity = Math.Max(0f, CalculateGlow(bulb, position));
                    UpdateGlowIntensity(bulb, dt);
                }
            }
        }

        private float CalculateBrightness(AnimatedBulb bulb, float position)
        {
            float baseBrightness = bulb.BaseBrightness;

            switch (_currentMode)
            {
                case 0: // Постоянный свет
                    return baseBrightness;

                case 1: // Плавное мерцание
                    // SmoothWave spans 0.4..1.0, so this floor clips its lower part to 0.5.
                    return baseBrightness * Math.Max(0.5f, SmoothWave(bulb));

                case 2: // Четные/нечетные
                    float evenOdd = EvenOddPhase(bulb);
                    // During its lit half a bulb goes 0.7 → 1.0 → 0.7 of base as the phase runs 0
                    // → 0.5 → 1. In the dark half it sits at 0.4.
                    return evenOdd < 0 ? baseBrightness * 0.4f : baseBrightness * (0.7f + 0.3f * (float)Math.Sin(evenOdd * Math.PI));

                default: // Бегущая волна
                    float influence = WaveInfluence(position);
                    // At the wave centre the bulb is at full base, at the wave's edge half of it,
                    // and outside the wave 0.4.
                    return influence < 0 ? baseBrightness * 0.4f : baseBrightness * (0.5f + 0.5f * influence);
            }
        }

        /// <summary>
        /// Uses the same modes as CalculateBrightness, but glow drops to 0 where brightness only
        /// dims.
        /// </summary>
        private float CalculateGlow(AnimatedBulb bulb, float position)
        {
            float baseIntensity = bulb.BaseGlowIntensity;

            switch (_currentMode)
            {
                case 0:
                    return baseIntensity;

                case 1:
                    return baseIntensity * SmoothWave(bulb);

                case 2:
                    float evenOdd = EvenOddPhase(bulb);
                    return evenOdd < 0 ? 0f : baseIntensity * (float)Math.Sin(evenOdd * Math.PI);

                default:
                    float influence = WaveInfluence(position);
                    return influence < 0 ? 0f : baseIntensity * influence;
            }
        }

        private float SmoothWave(AnimatedBulb bulb)
        {
            // Ranges from 0.4 to 1.0. SmoothBlinkSpeed is in radians per second, and the per-bulb
            // phase offsets the bulbs from each other.
            return 0.7f + 0.3f * (float)Math.Sin(_globalTime * (float)_config.SmoothBlinkSpeed + bulb.PhaseOffset);
        }

        /// <summary>
        /// Фаза 0..1 горящей половины цикла четные/нечетные, -1 когда лампочка погашена
        /// </summary>
        private float EvenOddPhase(AnimatedBulb bulb)
        {
            float cycleDuration = _config.EvenOddCycleDuration;
            // The cycle is two halves: even bulbs light in the first, odd in the second. With
            // duration 1 and global time 2.3, cycleTime is 0.3, so even bulbs return 0.3 and odd
            // ones -1.
            float cycleTime = _globalTime % (cycleDuration * 2);

            if (bulb.IsEven && cycleTime < cycleDuration)
                return cycleTime / cycleDuration;

            if (!bulb.IsEven && cycleTime >= cycleDuration)
                return (cycleTime - cycleDuration) / cycleDuration;

            return -1f;
        }

        /// <summary>
        /// Влияние волны 0..1 в пределах WaveLength, -1 вне волны
        /// </summary>
        private float WaveInfluence(float position)
        {
            // The wave centre runs from 0 to 1 along every wire and wraps. WaveSpeed is passes per
            // second.
            float wavePosition = (_globalTime * (float)_config.WaveSpeed) % 1.0f;

            float distance = Math.Abs(position - wavePosition);
            // Distance is measured around a loop, so the wave re-enters at the wire's start. A
            // position of 0.9 with the centre at 0.1 gives 0.8, which becomes 0.2.
            if (distance > 0.5f) distance = 1.0f - distance;

            float waveLength = (float)_config.WaveLength;
            // Falloff is linear: with WaveLength 0.2, a distance of 0.1 gives 0.5.
            if (distance <= waveLength)
                return 1.0f - distance / waveLength;

            return -1f;
        }

        /// <summary>
        /// Each frame closes the fraction TransitionSpeed × dt of the gap. At speed 3 and dt 0.016
        /// that is about 4.8%. The result is held in 0..1, and within 0.01 of the target it snaps
        /// to it.
        /// </summary>
        private void UpdateGlowIntensity(AnimatedBulb bulb, float deltaTime)
        {
            // Плавный переход к цели, вблизи цели значение прилипает к ней
            if (Math.Abs(bulb.GlowIntensity - bulb.TargetIntensity) > 0.01f)
            {
                float diff = bulb.TargetIntensity - bulb.GlowIntensity;
                bulb.GlowIntensity += diff * bulb.TransitionSpeed * deltaTime;
                bulb.GlowIntensity = Math.Max(0f, Math.Min(1f, bulb.GlowIntensity));
            }
            else
            {
                bulb.GlowIntensity = bulb.TargetIntensity;
            }
        }

        /// <summary>
        /// Returns the internal list itself, which later updates and relayouts change in place.
        /// </summary>
        public List<AnimatedBulb> GetAnimatedBulbs()
        {
            return _bulbs;
        }

        public void SetMode(int mode)
        {
            // Out-of-range modes clamp: 7 becomes 3 and -1 becomes 0. Both clocks restart, so
            // waves and cycles begin afresh.
            _currentMode = Math.Max(0, Math.Min(ModeCount - 1, mode));
            _modeTime = 0;
            _globalTime = 0;
        }

        public void SetVisible(bool visible)
        {
            // Only stored and reported by GetState. UpdateAnimation does not read it.
            _isVisible = visible;
        }

        public AnimationState GetState()
        {
            return new AnimationState
            {
                IsRunning = _isRunning,
                IsVisible = _isVisible,
                CurrentMode = _currentMode
            };
        }

        /// <summary>
        /// Запоминает новый размер для следующей раскладки. Уже разложенные лампочки
        /// RenderService сдвигает вместе с холстом.
        /// </summary>
        public void UpdateSize(float width, float height)
        {
            // Only stored. Bulbs are placed with the new size on the next InitializeSegments.
            _width = width;
            _height = height;
        }
    }
}
