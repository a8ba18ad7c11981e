/*
 * Renders snowflakes, snow piles, a snowplow and its smoke through SkRenderer onto a transparent
 * 500×250 bitmap and checks which places were painted. Render builds a fresh renderer for each
 * call, preloads its resources and sets the machine bitmap before drawing. Drawn scans a square
 * around a point for any non-transparent pixel. Each test asserts both that an item appears at its
 * place and that nearby empty spots stay clear.
 */
using System;
using System.Collections.Generic;
using Most.NewYearAnimation.Services.Core.DTO;
using Most.NewYearAnimation.Services.Rendering;
using SkiaSharp;
using Xunit;

namespace Most.NewYearAnimation.Tests
{
    /// <summary>
    /// SnowAnimationConfig holds System.Windows.Media.Color, which does not load here, so the
    /// physics, pile and snowplow services (all read the config) cannot run. The renderer draws
    /// flakes, piles, the machine and smoke without a config: PreloadResources is what
    /// Initialize does apart from keeping the config.
    /// </summary>
    public class SnowRenderingTests
    {
        [Fact]
        public void EveryFlakeTypeIncludingTheStarIsDrawnWhereTheFlakeIs()
        {
            var flakes = new List<SnowflakeData>();
            // Six flakes with types 0 to 5, spaced 80 px apart along y = 50: x runs 40, 120, …,
            // 440.
            for (int type = 0; type < 6; type++)
                flakes.Add(new SnowflakeData { X = 40 + 80 * type, Y = 50, Size = 30, Type = type, Opacity = 1, StartProgress = 1 });

            using var frame = Render(flakes, Array.Empty<SnowPileData>(), null, null);

            // Shapes reach 0.6 of Size (18 px) from the centre; the star is its six arms only.
            Assert.All(flakes, f => Assert.True(Drawn(frame, f.X, f.Y, 18), $"flake type {f.Type}"));
            // Point 80,50 lies midway between the first two flakes; its 65..95 column span stays
            // clear of their edges at 58 and 102.
            Assert.False(Drawn(frame, 80, 50, 15));
            // Row 120 is 70 px below the flakes, whose reach ends at y 68, so the 100..140 square
            // must stay empty.
            Assert.False(Drawn(frame, 240, 120, 20));
        }

        [Fact]
        public void PileIsFilledUnderItsContourAndAPileWithoutSnowIsSkipped()
        {
            var pile = new SnowPileData
            {
                CenterX = 130, BaseY = 200, Height = 30, SnowCount = 12,
                ContourPoints = new List<Vector2> { new Vector2(100, 200), new Vector2(115, 180), new Vector2(130, 170), new Vector2(145, 180), new Vector2(160, 200) }
            };
            var empty = new SnowPileData
            {
                CenterX = 330, BaseY = 200, SnowCount = 0,
                ContourPoints = new List<Vector2> { new Vector2(300, 200), new Vector2(330, 170), new Vector2(360, 200) }
            };

            using var frame = Render(Array.Empty<SnowflakeData>(), new[] { pile, empty }, null, null);

            // 130,190 lies between the contour peak at y 170 and the base at y 200, so it must be
            // filled.
            Assert.True(Drawn(frame, 130, 190, 0));
            // The square 127..133 × 157..163 lies wholly above the peak at y 170.
            Assert.False(Drawn(frame, 130, 160, 3));
            // This pile has a contour like the first one but SnowCount 0, and its interior must
            // stay empty.
            Assert.False(Drawn(frame, 330, 190, 5));
        }

        [Fact]
        public void SnowplowMachineAndItsSmokeAreDrawnAtTheirPlaces()
        {
            var plow = new SnowplowData { X = 20, Y = 100, Width = 120, Height = 80 };
            var smoke = new SnowplowSmokeParticleData { X = 250, Y = 60, Size = 30, Life = 1 };
            var machine = new SKBitmap(60, 40);
            machine.Erase(SKColors.DarkGray);

            using var frame = Render(Array.Empty<SnowflakeData>(), Array.Empty<SnowPileData>(), plow, new[] { smoke }, machine);

            // The centre of the plow's 120×80 rectangle at 20,100 is 80,140, where the solid grey
            // machine bitmap must show.
            Assert.Equal(SKColors.DarkGray, frame.GetPixel(80, 140));
            Assert.True(Drawn(frame, 250, 60, 0));
            // x 10 lies left of the plow's rectangle, which starts at x 20.
            Assert.False(Drawn(frame, 10, 140, 0));
            // The smoke particle at 250,60 with size 30 must not reach 80 px lower.
            Assert.False(Drawn(frame, 250, 140, 5));
        }

        private static SKBitmap Render(IReadOnlyList<SnowflakeData> flakes, IReadOnlyList<SnowPileData> piles,
            SnowplowData plow, IReadOnlyList<SnowplowSmokeParticleData> smoke, SKBitmap machine = null)
        {
            using var renderer = new SkRenderer();
            renderer.PreloadResources();
            // Tests that draw no plow pass the default null here.
            renderer.SetMachineBitmap(machine);

            // The canvas is cleared to transparent below, so any alpha above zero seen by Drawn
            // means the renderer painted that pixel.
            var frame = new SKBitmap(500, 250, SKColorType.Rgba8888, SKAlphaType.Premul);
            using (var canvas = new SKCanvas(frame))
            {
                canvas.Clear(SKColors.Transparent);
                // The snowball is left out: its paints read the config.
                renderer.Render(canvas, 1, 1, flakes, piles, plow, null, smoke);
            }
            return frame;
        }

        private static bool Drawn(SKBitmap bitmap, float x, float y, float radius)
        {
            // The bounds are truncated to int and inclusive, so radius 0 checks the single pixel
            // at the point; pixels outside the bitmap are skipped.
            for (int px = (int)(x - radius); px <= (int)(x + radius); px++)
                for (int py = (int)(y - radius); py <= (int)(y + radius); py++)
                    if (px >= 0 && py >= 0 && px < bitmap.Width && py < bitmap.Height && bitmap.GetPixel(px, py).Alpha > 0)
                        return true;
            return false;
        }
    }
}
