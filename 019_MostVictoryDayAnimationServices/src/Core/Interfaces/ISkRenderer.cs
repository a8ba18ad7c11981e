using System;
using System.Collections.Generic;
using SkiaSharp;
using Most.VictoryDayAnimation.Config;
using Most.VictoryDayAnimation.Services.Core.DTO;

namespace Most.VictoryDayAnimation.Services.Core.Interfaces;

/// <summary>
/// Manages SkiaSharp rendering of vehicles, smoke effects, and formations.
/// </summary>
public interface ISkRenderer : IDisposable
{
    /// <summary>
    /// Initializes the renderer with animation configuration.
    /// </summary>
    /// <param name="config">Animation configuration parameters.</param>
    void Initialize(AnimationConfig config);

    /// <summary>
    /// Sets the leader vehicle image bitmap.
    /// </summary>
    /// <param name="bitmap">Leader vehicle bitmap (ship or tank).</param>
    void SetLeaderBitmap(SKBitmap? bitmap);

    /// <summary>
    /// Sets the follower vehicle image bitmap.
    /// </summary>
    /// <param name="bitmap">Follower vehicle bitmap (ship or tank).</param>
    void SetFollowerBitmap(SKBitmap? bitmap);

    /// <summary>
    /// Sets the flag image bitmap.
    /// </summary>
    /// <param name="bitmap">Flag bitmap.</param>
    void SetFlagBitmap(SKBitmap? bitmap);

    /// <summary>
    /// Main rendering method for the animation frame.
    /// </summary>
    /// <param name="canvas">SKCanvas to draw on.</param>
    /// <param name="dpiScaleX">Horizontal DPI scaling factor.</param>
    /// <param name="dpiScaleY">Vertical DPI scaling factor.</param>
    /// <param name="vehicles">All vehicles to render (can be single or multiple in formation).</param>
    /// <param name="smokeParticles">All smoke particles to render.</param>
    void Render(SKCanvas canvas, double dpiScaleX, double dpiScaleY, IReadOnlyList<VehicleData> vehicles, IReadOnlyList<SmokeParticleData> smokeParticles);
}
