/*
 * Plain mutable data for one garland light that IAnimationService.GetAnimatedBulbs hands out for
 * drawing: a position, an index, and brightness and glow values that start at 1. The transition
 * speed starts at 3 and the colour at white.
 */
using System;
using SkiaSharp;

namespace Most.CosmonauticsDay.Services.Animation
{
    public class AnimatedBulb
    {
        public SKPoint Position { get; set; }
        public int Index { get; set; }
        public float Brightness { get; set; } = 1.0f;
        public float TargetBrightness { get; set; } = 1.0f;
        public float TransitionSpeed { get; set; } = 3.0f;
        public SKColor Color { get; set; } = new SKColor(255, 255, 255); // Цвет огонька
        public float BaseBrightness { get; set; } = 1.0f;
        public float BaseGlowIntensity { get; set; } = 1.0f;
        public float GlowIntensity { get; set; } = 1.0f;
        public float CurrentBrightness { get; set; } = 1.0f;
    }
}
