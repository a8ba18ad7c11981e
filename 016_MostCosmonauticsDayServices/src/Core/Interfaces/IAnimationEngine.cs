/*
 * Contract for the launch driver: Initialize it with a config and a rocket bitmap, then use Start,
 * Pause, Resume or Stop. Call Update each frame with the elapsed time and canvas size, and read
 * GetState for drawing; events report rocket activity and completion.
 */
using SkiaSharp;
using Most.CosmonauticsDay.Config;
using Most.CosmonauticsDay.Services.Core.DTO;
using System;

namespace Most.CosmonauticsDay.Services.Core.Interfaces
{
    public interface IAnimationEngine : IDisposable
    {
        void Initialize(AnimationConfig config, SKBitmap rocketBitmap);
        void Start();
        void Stop();
        void Pause();
        void Resume();
        void Update(double deltaTime, double canvasWidth, double canvasHeight);
        bool IsRocketActive { get; }
        void CycleFlameColor();
        int CurrentFlameColorIndex { get; }
        RocketRenderData GetState();
        void SetVolumeProvider(Func<double> volumeProvider);
        
        event Action<bool> RocketStateChanged;
        event Action AnimationCompleted;
    }
}
