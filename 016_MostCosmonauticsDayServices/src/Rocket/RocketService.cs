/*
 * Drives a rocket launch through a fixed sequence of phases and keeps the shared RocketData that
 * the renderer reads. Start resets the rocket to PreSmoke and precomputes each phase's length
 * scaled by TimeScale. Each Update then advances one timer, places the rocket on the first usable
 * canvas size, follows canvas resizes and runs the current phase's step. PreSmoke only lets the
 * smoke emitter run. Vibration shakes the rocket while the flame ramps up and raises AscentStarted
 * when it ends. Ascent lifts the rocket with an eased speed until it is far off screen, and Stop
 * then ends the run.
 */
using System;
using System.Collections.Generic;
using SkiaSharp;
using Most.CosmonauticsDay.Config;
using Most.CosmonauticsDay.Services.Core.DTO;
using Most.CosmonauticsDay.Services.Core.Interfaces;

namespace Most.CosmonauticsDay.Services.Rocket
{
    public class RocketService : IRocketService
    {

        /// <summary>
        /// Returns the live object, so callers see every later change made by Update.
        /// </summary>
        public RocketData? GetRocketData()
        {
            return _rocket;
        }
        private readonly AnimationConfig _config;
        private readonly ISmokeEmitter _smokeEmitter;
        private readonly IFlameController _flameController;
        private RocketData? _rocket;
        /// <summary>
        /// Time spent in the current phase. It is reset to 0 on each phase change, and any time
        /// past the phase end is dropped.
        /// </summary>
        private double _phaseTimer;
        private bool _isRunning;
        private bool _isDisposed;
        private double _effectiveSmokeDuration;
        private double _effectiveVibrationDuration;
        private double _effectiveAscentDuration;
        private double _effectiveFlightDuration;
        /// <summary>
        /// Canvas size at the last applied resize, used to move the rocket by the size difference.
        /// </summary>
        private float _lastCanvasWidth;
        private float _lastCanvasHeight;
        private const float ResizeThreshold = 10.0f;

        #region IRocketService

        public bool IsActive => _isRunning;

        public IReadOnlyList<SmokeParticleData> GetSmokeParticles()
        {
            return _smokeEmitter?.GetParticles()
                   ?? Array.Empty<SmokeParticleData>();
        }

        /// <summary>
        /// Stop does not change Phase, so after a run ends this keeps reporting the last phase
        /// until Start.
        /// </summary>
        public RocketPhase CurrentPhase => _rocket?.Phase ?? RocketPhase.Idle;
        #endregion IRocketService

        #region События

        public event Action AscentStarted;
        /// <summary>
        /// Set by Start and by Stop so that the next Update places the rocket and starts the
        /// emitter.
        /// </summary>
        private bool _isFirstUpdate = true;
        #endregion

        public RocketService(AnimationConfig config,
            ISmokeEmitter smokeEmitter,
            IFlameController flameController)
        {
            _config = config ?? throw new ArgumentNullException(nameof(config));
            _smokeEmitter = smokeEmitter
                          ?? throw new ArgumentNullException(nameof(smokeEmitter));
            _flameController = flameController
                               ?? throw new ArgumentNullException(nameof(flameController));

            _rocket = new RocketData
            {
                Width = _config.RocketWidth,
                Height = _config.RocketHeight,
                Phase = RocketPhase.Idle,
                FlameIntensity = 0f,
                FlameColorIndex = 0
            };
        }

        public void Start(float canvasWidth, float canvasHeight)
        {
            // Calls during a run are ignored; a restart needs Stop first.
            if (_isRunning || _isDisposed)
                return;

            _effectiveSmokeDuration = AnimationTimeHelper.GetEffectiveDuration(
                _config.PreLaunchSmokeDuration, _config.TimeScale);
            _effectiveVibrationDuration = AnimationTimeHelper.GetEffectiveDuration(
                _config.VibrationDuration, _config.TimeScale);
            _effectiveAscentDuration = AnimationTimeHelper.GetEffectiveDuration(
                _config.AscentPhaseDuration, _config.TimeScale);
            _effectiveFlightDuration = AnimationTimeHelper.GetEffectiveDuration(
                _config.FlightPhaseDuration, _config.TimeScale);

            // Position is not touched here; it is set on the first Update that sees a canvas
            // larger than 50 by 50.
            _rocket!.Phase = RocketPhase.PreSmoke;
            _rocket.PhaseProgress = 0f;
            _rocket.VerticalSpeed = 0f;
            _rocket.FlameIntensity = 0f;
            _rocket.Scale = 1.0f;
            _phaseTimer = 0.0;
            _isRunning = true;
            _isFirstUpdate = true;
        }

        public void Update(double deltaTime, float canvasWidth, float canvasHeight)
        {
            if (!_isRunning || _isDisposed || _rocket == null)
                return;

            // Until a canvas larger than 50 in both sizes arrives, the rocket has no position and
            // smoke hasn't started, but phase timing already runs.
            if (_isFirstUpdate && canvasWidth > 50 && canvasHeight > 50)
            {
                InitializeRocketPosition(canvasWidth, canvasHeight);
                _isFirstUpdate = false;
            }

            // The recorded size changes only when a difference exceeds 10 units, so several small
            // changes add up and are applied together once they pass the threshold.
            bool resized = Math.Abs(canvasWidth - _lastCanvasWidth) > ResizeThreshold ||
                           Math.Abs(canvasHeight - _lastCanvasHeight) > ResizeThreshold;

            if (resized)
            {
                float deltaX = canvasWidth - _lastCanvasWidth;
                float deltaY = canvasHeight - _lastCanvasHeight;

                // Moving by the size difference keeps the rocket at a fixed distance from the
                // right and bottom edges. Example: width growing from 1000 to 1200 moves X from
                // 850 to 1050.
                _rocket.X += deltaX;
                _rocket.Y += deltaY;
                _smokeEmitter?.ShiftEmissionPoint(deltaX, deltaY);

                _lastCanvasWidth = canvasWidth;
                _lastCanvasHeight = canvasHeight;
            }

            // Advanced before the phase step, so the step sees a time that includes this frame.
            _phaseTimer += deltaTime;

            switch (_rocket.Phase)
            {
                case RocketPhase.PreSmoke:
                    UpdatePreSmokePhase(deltaTime);
                    break;
                case RocketPhase.Vibration:
                    UpdateVibrationPhase(deltaTime);
                    break;
                case RocketPhase.Ascent:
                    UpdateAscentPhase(deltaTime, canvasHeight);
                    break;
            }

            // Smoke keeps updating in every phase, so particles emitted before launch go on
            // drifting and fading during the ascent.
            _smokeEmitter?.Update(deltaTime);
        }

        private void InitializeRocketPosition(float canvasWidth, float canvasHeight)
        {
            float safeWidth = canvasWidth > 50 ? canvasWidth : 1000;
            float safeHeight = canvasHeight > 50 ? canvasHeight : 800;

            // X marks the horizontal center of the rocket's base, and Y sits 40 units above the
            // canvas bottom. The fallback sizes 1000 by 800 apply only when this is called with a
            // small canvas.
            _rocket!.X = safeWidth - _config.RocketOffsetFromRight;
            _rocket.Y = safeHeight - 40f;

            // Smoke runs for the same scaled length as PreSmoke, starts at the rocket's base and
            // emits two particles per 60th of a second.
            _smokeEmitter!.Start(_effectiveSmokeDuration, new SkiaSharp.SKPoint(_rocket.X, _rocket.Y), 2);

            _lastCanvasWidth = canvasWidth;
            _lastCanvasHeight = canvasHeight;
        }

        private void UpdatePreSmokePhase(double deltaTime)
        {
            _rocket!.PhaseProgress = AnimationTimeHelper.GetPhaseProgress(
                _phaseTimer, _config.PreLaunchSmokeDuration, _config.TimeScale);
            _rocket.FlameIntensity = 0f;

            if (_phaseTimer >= _effectiveSmokeDuration)
            {
                _rocket.Phase = RocketPhase.Vibration;
                _phaseTimer = 0.0;
            }
        }

        private void UpdateVibrationPhase(double deltaTime)
        {
            _rocket!.PhaseProgress = AnimationTimeHelper.GetPhaseProgress(
                _phaseTimer, _config.VibrationDuration, _config.TimeScale);
            float progress = _rocket.PhaseProgress;
            // Amplitude falls linearly to 0 over the phase while flame intensity rises from 0 to
            // 1. The vertical shake uses 30% of the amplitude at 1.5 times the frequency.
            float amplitude = _config.VibrationAmplitude * (1f - progress);
            float frequency = _config.VibrationFrequency;
            _rocket.VibrationOffsetX = (float)(amplitude * Math.Sin(
                                                   2 * Math.PI * frequency * _phaseTimer));
            _rocket.VibrationOffsetY = (float)(amplitude * 0.3f * Math.Cos(
                                                   2 * Math.PI * frequency * 1.5 * _phaseTimer));
            _rocket.FlameIntensity = progress;

            if (_phaseTimer >= _effectiveVibrationDuration)
            {
                _rocket.Phase = RocketPhase.Ascent;
                _phaseTimer = 0.0;
                // Ascent starts at the minimum speed, which matches easedT = 0 in the next phase.
                _rocket.VerticalSpeed = _config.MinAscentSpeed;
                AscentStarted?.Invoke();
            }
        }

        private void UpdateAscentPhase(double deltaTime, float canvasHeight)
        {
            if (_phaseTimer < _effectiveAscentDuration)
            {
                float t = AnimationTimeHelper.GetPhaseProgress(
                    _phaseTimer, _config.AscentPhaseDuration, _config.TimeScale);
                // Ease-out curve: t = 0.5 gives 0.75, so speed rises quickly at first and then
                // levels off toward MaxAscentSpeed.
                float easedT = 1 - (1 - t) * (1 - t);
                _rocket!.VerticalSpeed = _config.MinAscentSpeed +
                                         (_config.MaxAscentSpeed - _config.MinAscentSpeed) * easedT;
                float damping = 1.0f - t;
                // Per-frame factor that drops from 1.0 at t = 0 to 0.95 at t = 1, so leftover
                // shake decays faster as the ascent goes on.
                _rocket.VibrationOffsetX *=
                    (float)(0.95 + 0.05 * damping);
                _rocket.VibrationOffsetY *=
                    (float)(0.95 + 0.05 * damping);
            }
            else
            {
                _rocket!.VerticalSpeed = _config.MaxAscentSpeed;
                _rocket.VibrationOffsetX *= 0.9f;
                _rocket.VibrationOffsetY *= 0.9f;

                // The run ends only when two conditions hold: the rocket's Y plus its height is
                // below -50, and half the flight duration has passed after the ascent phase.
                double fadeOutDuration = _effectiveFlightDuration * 0.5;
                if (_rocket.Y + _rocket.Height < -50 &&
                    _phaseTimer >= _effectiveAscentDuration + fadeOutDuration)
                {
                    Stop();
                    return;
                }
            }

            // Y decreases, which moves the rocket up. Example: speed 200 and deltaTime 0.016 lift
            // it by 3.2.
            _rocket.Y -= _rocket.VerticalSpeed * (float)deltaTime;
        }

        public void CycleFlameColor()
        {
            if (_isDisposed)
                return;

            _flameController!.CycleColor();
        }

        public void Stop()
        {
            // The emitter's Stop also clears existing particles, so the smoke disappears at once.
            _isRunning = false;
            _smokeEmitter?.Stop();
            _isFirstUpdate = true;
        }

        public void Dispose()
        {
            if (_isDisposed)
                return;

            _isDisposed = true;
            _smokeEmitter?.Dispose();
        }

        public void Initialize(AnimationConfig config, SkiaSharp.SKBitmap rocketBitmap)
        {
        }
    }
}
