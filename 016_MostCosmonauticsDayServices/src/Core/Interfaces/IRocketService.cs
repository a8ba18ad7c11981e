/*
 * Runs the rocket itself: it is set up once with a config and bitmap, then started and updated
 * with the canvas size. It can be queried for its phase, rocket data and smoke particles, and
 * AscentStarted signals the climb.
 */
using SkiaSharp;
using Most.CosmonauticsDay.Config;
using Most.CosmonauticsDay.Services.Core.DTO;
using System.Collections.Generic;

namespace Most.CosmonauticsDay.Services.Core.Interfaces
{
    public interface IRocketService : System.IDisposable
    {
        void Initialize(AnimationConfig config, SKBitmap rocketBitmap);
        void Start(float canvasWidth, float canvasHeight);
        void Stop();
        void Update(double deltaTime, float canvasWidth, float canvasHeight);
        void CycleFlameColor();
        bool IsActive { get; }
        RocketPhase CurrentPhase { get; }
        RocketData GetRocketData();
        IReadOnlyList<SmokeParticleData> GetSmokeParticles();
        event System.Action AscentStarted;
    }
}
