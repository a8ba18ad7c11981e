/*
 * Produces and simulates smoke particles around an emission point for a limited time. Start sets
 * the point, the duration and the rate. Each Update counts down the emission time and adds new
 * particles while it lasts. It then moves, grows and fades every particle and drops those that are
 * used up. GetParticles exposes the same list as a read-only view, so readers see the particles as
 * of the last Update.
 */
using System;
using System.Collections.Generic;
using SkiaSharp;
using Most.CosmonauticsDay.Services.Core.DTO;
using Most.CosmonauticsDay.Services.Core.Interfaces;

namespace Most.CosmonauticsDay.Services.Smoke
{
    public class SmokeEmitter : ISmokeEmitter
    {
        private bool _isEmitting;
        private double _emitTimer;
        private double _emitDuration;
        private int _particlesPerFrame;
        private bool _isDisposed;
        private SKPoint _currentEmissionPoint;
        private const float MinInitialSize = 8f;
        private const float MaxInitialSize = 18f;
        private const float GrowthRate = 0.4f;
        private const float FadeRate = 0.35f;
        private const float MaxLifetime = 3.5f;
        private const float MinSpeedY = -5f;
        private const float MaxSpeedY = 5f;
        private const float MinSpeedX = -20f;
        private const float MaxSpeedX = 20f;
        private readonly List<SmokeParticleData> _particles =
            new List<SmokeParticleData>(64);

        private readonly Random _random = new Random();
        /// <summary>
        /// Stays true after emission ends until every remaining particle has faded out.
        /// </summary>
        public bool IsActive => _isEmitting || _particles.Count > 0;

        public SmokeEmitter()
        { }

        public void Start(double duration, SKPoint emissionPoint, int particlesPerFrame)
        {
            if (_isDisposed)
                return;

            // Duration is at least 1 and the rate at least 1, whatever the caller passes.
            _emitDuration = Math.Max(1.0, duration);
            _currentEmissionPoint = emissionPoint;
            _particlesPerFrame = Math.Max(1, particlesPerFrame);
            _emitTimer = 0;
            _isEmitting = true;
        }

        public void Stop()
        {
            _isEmitting = false;
            Clear();
        }

        /// <summary>
        /// Only new particles follow the shift; those already emitted keep their positions. The
        /// shift is ignored once emission has ended.
        /// </summary>
        public void ShiftEmissionPoint(float deltaX, float deltaY)
        {
            if (_isEmitting)
            {
                _currentEmissionPoint.X += deltaX;
                _currentEmissionPoint.Y += deltaY;
            }
        }

        public void Update(double deltaTime)
        {
            if (_isDisposed)
                return;

            if (_isEmitting)
            {
                _emitTimer += deltaTime;
                // The frame that reaches the duration emits nothing, but existing particles are
                // still updated below.
                if (_emitTimer >= _emitDuration)
                {
                    _isEmitting = false;
                }
                else
                {
                    EmitParticles(deltaTime);
                }
            }

            UpdateParticles(deltaTime);
        }

        private void EmitParticles(double deltaTime)
        {
            // The rate is given per 60th of a second and truncated. Example: 2 particles at
            // deltaTime 1/60 gives 2, but any deltaTime below 1/120 gives 0.
            int count = (int)(_particlesPerFrame * deltaTime * 60);
            for (int i = 0; i < count; i++)
            {
                bool isLeftNozzle = _random.NextDouble() > 0.5;
                _particles.Add(CreateParticle(isLeftNozzle));
            }
        }

        private SmokeParticleData CreateParticle(bool isLeftNozzle)
        {
            // Each particle picks one of two nozzles, 15 units left or right of the point.
            float nozzleOffset = isLeftNozzle ? -15f : 15f;
            float horizontalDir = _random.NextDouble() > 0.5 ? 1f : -1f;

            // Position is jittered by ±6 horizontally and ±4 vertically. Horizontal speed is 30 to
            // 70 in a random direction, while vertical speed is only ±5, so the smoke spreads
            // sideways. A FadeRate of 0.245 to 0.35 takes Life from 1 to the 0.01 removal limit in
            // about 2.8 to 4 seconds. Roughness of 0 to 0.6 makes about half the particles exceed
            // the 0.3 at which SmokeRenderer draws a jagged outline.
            return new SmokeParticleData
            {
                X = _currentEmissionPoint.X + nozzleOffset + (float)(_random.NextDouble() * 12 - 6),
                Y = _currentEmissionPoint.Y + (float)(_random.NextDouble() * 8 - 4),
                Size = (float)(MinInitialSize + _random.NextDouble() * (MaxInitialSize - MinInitialSize)),
                Life = 1.0f,
                SpeedY = (float)(MinSpeedY + _random.NextDouble() * (MaxSpeedY - MinSpeedY)),
                SpeedX = horizontalDir * (float)(30.0 + _random.NextDouble() * 40.0),
                GrowthRate = GrowthRate * (float)(0.8 + _random.NextDouble() * 0.4),
                FadeRate = FadeRate * (float)(0.7 + _random.NextDouble() * 0.3),
                RandomPhase = (float)(_random.NextDouble() * Math.PI * 2),
                CreationTime = DateTime.Now.TimeOfDay.TotalSeconds,
                Ellipticity = (float)_random.NextDouble(),
                Rotation = (float)(_random.NextDouble() * Math.PI * 2),
                Roughness = (float)_random.NextDouble() * 0.6f,
                OffsetX = nozzleOffset,
                Density = 0.5f + (float)_random.NextDouble() * 0.8f,
                LightOffset = (float)(_random.NextDouble() * 1.2 - 0.6)
            };
        }

        private void UpdateParticles(double deltaTime)
        {
            // Walks backward so RemoveAt doesn't shift elements that haven't been visited yet.
            for (int i = _particles.Count - 1; i >= 0; i--)
            {
                var p = _particles[i];
                p.X += p.SpeedX * (float)deltaTime;
                p.Y += p.SpeedY * (float)deltaTime;
                p.Size += p.GrowthRate * (float)deltaTime;
                p.Life -= p.FadeRate * (float)deltaTime;
                // Damping is applied per call, not per second, so particles slow down faster at
                // higher update rates.
                p.SpeedX *= 0.99f;
                p.SpeedY *= 0.99f;
                // CreationTime and RandomPhase never change after creation, so this adds a
                // constant drift of at most 0.5 units per second rather than a sway.
                p.X += (float)(Math.Sin(p.CreationTime + p.RandomPhase) * 0.5 * (float)deltaTime);

                // Size grows by 0.32 to 0.48 per second, so fading ends a particle long before the
                // 200 size limit in practice.
                if (p.Life <= 0.01f || p.Size > 200f)
                {
                    _particles.RemoveAt(i);
                    continue;
                }
                // Stores the updated particle back into its slot.
                _particles[i] = p;
            }
        }
        /// <summary>
        /// A view on the live list, not a copy.
        /// </summary>
        public IReadOnlyList<SmokeParticleData> GetParticles() =>
            _particles.AsReadOnly();

        public void Clear()
        {
            lock (_particles)
            {
                _particles.Clear();
            }
        }

        #region IDisposable Support

        public void Dispose()
        {
            if (_isDisposed)
                return;

            _isDisposed = true;
            _particles.Clear();
        }
        #endregion
    }
}
