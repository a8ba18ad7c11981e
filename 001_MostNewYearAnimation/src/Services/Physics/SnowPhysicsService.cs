/*
 * Simulates falling snow for a frame-driven animation. Update either clears every flake when snow
 * is disabled, or advances the gradual-start ramp, spawns new flakes from a per-second rate, and
 * then moves, sways, rotates and culls the existing ones. A flake that reaches the accumulation
 * line above the canvas bottom is passed to SnowflakeAccumulated and removed. One that drifts more
 * than 50 px beyond the canvas is dropped without notice. StartGradualSnow begins a wall-clock
 * ramp that scales the spawn rate, and StopSnow ends it and clears the list; Initialize must run
 * before Update because the config is read every frame.
 */
using Most.NewYearAnimation.Config;
using Most.NewYearAnimation.Services.Core.DTO;
using Most.NewYearAnimation.Services.Core.Interfaces;
using System;
using System.Collections.Generic;

namespace Most.NewYearAnimation.Services.Physics
{
    public class SnowPhysicsService : ISnowPhysicsService
    {
        /// <summary>
        /// Live flake list handed out by GetSnowflakes; Update walks it backwards so RemoveAt does
        /// not skip entries.
        /// </summary>
        private readonly List<SnowflakeData> _snowflakes = new List<SnowflakeData>();
        private readonly Random _random = new Random();
        /// <summary>
        /// Ramp state: the flag is set by StartGradualSnow, and progress runs from 0 to 1 over
        /// SnowStartDurationSeconds measured from _snowStartTime.
        /// </summary>
        private bool _isSnowStarting;
        private DateTime _snowStartTime;
        private float _snowStartProgress;
        /// <summary>
        /// Holds the fractional part of spawns owed but not yet created.
        /// </summary>
        private double _spawnAccumulator;
        private SnowAnimationConfig _config;
        /// <summary>
        /// Raised with the flake just before it is removed at the accumulation line.
        /// </summary>
        public event Action<SnowflakeData> SnowflakeAccumulated;
        public void Initialize(SnowAnimationConfig config)
        {
            _config = config;
        }
        /// <summary>
        /// deltaTime is in seconds, since it multiplies a per-second spawn rate. Progress is
        /// updated first so spawning and fading use this frame's ramp value.
        /// </summary>
        public void Update(double deltaTime, double canvasWidth, double canvasHeight, bool isSnowEnabled)
        {
            if (!isSnowEnabled)
            {
                // Disabling drops all flakes at once but leaves the ramp state as it was.
                _snowflakes.Clear();
                return;
            }

            UpdateSnowStartProgress(deltaTime);
            GenerateSnowflakes(deltaTime, canvasWidth, canvasHeight);
            UpdateExistingSnowflakes(deltaTime, canvasWidth, canvasHeight);
        }
        private void UpdateSnowStartProgress(double deltaTime)
        {
            if (_isSnowStarting)
            {
                // Uses the wall clock rather than deltaTime; with a 4 s duration and 1 s elapsed,
                // progress is 0.25.
                double elapsed = (DateTime.Now - _snowStartTime).TotalSeconds;
                _snowStartProgress = (float)Math.Min(1.0, elapsed / _config.SnowStartDurationSeconds);

                if (_snowStartProgress >= 1.0f)
                {
                    // Once the ramp reaches 1 it switches off, and later frames skip this block.
                    _isSnowStarting = false;
                }
            }
        }
        private void GenerateSnowflakes(double deltaTime, double canvasWidth, double canvasHeight)
        {
            // During the ramp the spawn rate is scaled by progress, so at 0.5 half as many flakes
            // appear.
            float generationProgress = _isSnowStarting ? _snowStartProgress : 1.0f;
            // Fractional spawns carry over between frames, so 30 per second at 60 fps gives one
            // flake every second frame.
            _spawnAccumulator += _config.SnowflakesPerSecond * deltaTime * generationProgress;
            int flakesToGenerate = (int)_spawnAccumulator;
            _spawnAccumulator -= flakesToGenerate;

            for (int i = 0; i < flakesToGenerate; i++)
            {
                // Automatic spawning stops at 400 live flakes; spawns cut off here are not carried
                // over, because the accumulator was already reduced.
                if (_snowflakes.Count >= 400) break;

                _snowflakes.Add(CreateSnowflake(canvasWidth, canvasHeight));
            }
        }
        private SnowflakeData CreateSnowflake(double canvasWidth, double canvasHeight)
        {
            // Spawns above the top edge by the base size plus the offset, so flakes enter from
            // outside the view.
            float spawnY = (float)(-_config.SnowflakeBaseSize - _config.SnowSpawnTopOffset);
            // Size is the base ±3, then clamped to 6..30; a base of 4 gives 1..7, clamped to 6..7.
            float sizeVariation = (float)(_config.SnowflakeBaseSize + (_random.NextDouble() * 6 - 3));
            sizeVariation = Math.Max(6f, Math.Min(30f, sizeVariation));

            // Fall speed is 0.5 to 1.5 times the configured one, and rotation is 180 to 270
            // degrees per second in a random direction. Type 0..5 picks one of the renderer's six
            // shapes, and StartProgress is 0 for flakes born during the ramp.
            var snowflake = new SnowflakeData
            {
                X = (float)(_random.NextDouble() * canvasWidth),
                Y = spawnY,
                InitialX = (float)(_random.NextDouble() * canvasWidth),
                Size = sizeVariation,
                FallSpeed = (float)(_config.FallSpeed * (0.5 + _random.NextDouble())),
                Rotation = 0,
                RotationSpeed = (float)(_random.NextDouble() * 90 + 180) * (_random.Next(2) == 0 ? -1 : 1),
                Opacity = 0.8f + (float)(_random.NextDouble() * 0.2f),
                Type = _random.Next(0, 6),
                CreationTime = DateTime.Now,
                StartProgress = _isSnowStarting ? 0.0f : 1.0f
            };

            InitializeSwayParameters(snowflake);

            return snowflake;
        }
        private void InitializeSwayParameters(SnowflakeData snowflake)
        {
            // Amplitude 1.5..4.5, frequency 0.3..2.3, phase 0..2π, so flakes sharing one clock
            // still sway out of step.
            snowflake.SwayAmplitude = 1.5f + (float)(_random.NextDouble() * 3);
            snowflake.SwayFrequency = 0.3f + (float)(_random.NextDouble() * 2);
            snowflake.SwayPhase = (float)(_random.NextDouble() * Math.PI * 2);
        }
        private void UpdateExistingSnowflakes(double deltaTime, double canvasWidth, double canvasHeight)
        {
            DateTime currentTime = DateTime.Now;

            for (int i = _snowflakes.Count - 1; i >= 0; i--)
            {
                var flake = _snowflakes[i];
                // Raises opacity by 2 per second up to 0.8 times the ramp progress, and copies the
                // progress the renderer uses for fade and scale.
                if (_isSnowStarting && flake.Opacity < 0.8f * _snowStartProgress)
                {
                    flake.Opacity = (float)Math.Min(
                        flake.Opacity + deltaTime * 2.0,
                        0.8f * _snowStartProgress);
                    flake.StartProgress = _snowStartProgress;
                }
                // FallSpeed is per 1/60 s: FallSpeed 2 at a deltaTime of 1/30 moves the flake 4
                // px.
                flake.Y += flake.FallSpeed * (float)deltaTime * 60.0f;
                UpdateEllipticalSway(flake, deltaTime, currentTime);
                flake.Rotation += flake.RotationSpeed * (float)deltaTime;
                // Checked before the off-canvas test, so a flake past both limits is accumulated
                // rather than dropped.
                if (flake.Y >= canvasHeight - _config.SnowAccumulationLineHeight)
                {
                    SnowflakeAccumulated?.Invoke(flake);
                    _snowflakes.RemoveAt(i);
                }
                else if (flake.Y > canvasHeight + 50 || flake.X < -50 || flake.X > canvasWidth + 50)
                {
                    _snowflakes.RemoveAt(i);
                }
                else
                {
                    _snowflakes[i] = flake;
                }
            }
        }
        private void UpdateEllipticalSway(SnowflakeData flake, double deltaTime, DateTime currentTime)
        {
            // Every flake reads the same time-of-day clock; only its own frequency and phase set
            // it apart.
            float timeSeconds = (float)currentTime.TimeOfDay.TotalSeconds;

            float horizontalAmplitude = flake.SwayAmplitude;
            float verticalAmplitude = horizontalAmplitude * 0.6f;

            float swayFrequency = flake.SwayFrequency;
            float swayPhase = flake.SwayPhase;

            // X is recomputed from InitialX each frame rather than moved step by step: amplitude 3
            // with the peak factor 1.6 swings up to 38.4 px either side.
            float horizontalOffset = (float)Math.Sin(timeSeconds * swayFrequency + swayPhase) * horizontalAmplitude;

            float verticalOffset = 0;
            // The vertical bob starts only after the flake has lived 1.5 s.
            if ((currentTime - flake.CreationTime).TotalSeconds > 1.5)
            {
                verticalOffset = (float)Math.Cos(timeSeconds * swayFrequency + swayPhase) * verticalAmplitude;
            }

            // The factor swings between 0 and 1.6 at 0.3 times the sway frequency, slowly swelling
            // and calming the sway.
            float variationFactor = (float)Math.Sin(timeSeconds * swayFrequency * 0.3f) * 0.8f + 0.8f;
            horizontalOffset *= variationFactor;
            verticalOffset *= variationFactor;

            flake.X = flake.InitialX + horizontalOffset * 8;
            // The vertical term is added as a speed scaled by deltaTime, not as an offset.
            flake.Y += verticalOffset * 25 * (float)deltaTime;
        }
        public IReadOnlyList<SnowflakeData> GetSnowflakes()
        {
            // Returns the live list, so the caller sees the changes made by the next Update.
            return _snowflakes;
        }
        public void AddSnowflakes(int count, double canvasWidth, double canvasHeight)
        {
            for (int i = 0; i < count; i++)
            {
                // Manual bursts allow up to 5000 flakes, but while 400 or more remain, Update
                // spawns nothing new.
                if (_snowflakes.Count >= 5000) break;
                _snowflakes.Add(CreateSnowflake(canvasWidth, canvasHeight));
            }
        }
        public void Clear()
        {
            _snowflakes.Clear();
        }
        /// <summary>
        /// Restarts the ramp from zero and keeps existing flakes.
        /// </summary>
        public void StartGradualSnow()
        {
            _isSnowStarting = true;
            _snowStartTime = DateTime.Now;
            _snowStartProgress = 0.0f;
        }
        public void StopSnow()
        {
            // Unlike disabling snow in Update, this also resets the ramp.
            _isSnowStarting = false;
            _snowStartProgress = 0.0f;
            Clear();
        }
        public void Dispose()
        {
            Clear();
        }
    }
}
