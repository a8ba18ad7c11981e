/*
 * Emits smoke particles from a point for a set duration at a given count per frame, advances them
 * on Update, and can shift the point.
 */
using SkiaSharp;
using System.Collections.Generic;
using Most.CosmonauticsDay.Services.Core.DTO;

namespace Most.CosmonauticsDay.Services.Core.Interfaces
{
    public interface ISmokeEmitter : System.IDisposable
    {
        void Start(double duration, SKPoint emissionPoint, int particlesPerFrame);
        void Stop();
        void Update(double deltaTime);
        IReadOnlyList<SmokeParticleData> GetParticles();
        bool IsActive { get; }
        void ShiftEmissionPoint(float deltaX, float deltaY);
    }
}
