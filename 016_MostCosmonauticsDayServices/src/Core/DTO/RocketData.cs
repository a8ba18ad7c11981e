/*
 * Holds the rocket's per-frame values: placement, size, phase and progress, vibration offsets and
 * flame settings. RocketRenderData bundles these with smoke particles and a centre/edge flame
 * colour pair, which AnimationEngine.GetState fills for a renderer.
 */
using System.Collections.Generic;
using SkiaSharp;

namespace Most.CosmonauticsDay.Services.Core.DTO
{
    public class RocketData
    {
        public float X { get; set; }
        public float Y { get; set; }
        public float Width { get; set; }
        public float Height { get; set; }
        /// <summary>
        /// Scale defaults to 1, while the other numbers start at zero and Phase starts at Idle.
        /// </summary>
        public float Scale { get; set; } = 1f;
        public RocketPhase Phase { get; set; }
        public float PhaseProgress { get; set; }
        public float VerticalSpeed { get; set; }
        public float VibrationOffsetX { get; set; }
        public float VibrationOffsetY { get; set; }
        public float FlameIntensity { get; set; }
        public int FlameColorIndex { get; set; }
    }

    public class RocketRenderData
    {
        public RocketData Rocket { get; set; }
        public IReadOnlyList<SmokeParticleData> SmokeParticles { get; set; }
        public (SKColor Center, SKColor Edge) FlameColors { get; set; }
    }
}
