using System.Collections.Generic;
using System.Linq;
using Most.WomensDayAnimation.Config;
using Most.WomensDayAnimation.Services.Engine;
using Most.WomensDayAnimation.Services.Rendering;
using Most.WomensDayAnimation.Services.Rendering.Flag;
using SkiaSharp;
using Xunit;

namespace Most.WomensDayAnimation.Tests
{
    /// <summary>
    /// The women's day vehicle: engine stepped from its config, frames drawn by its SkRenderer.
    /// The engine's flag lookup goes through WPF, which is absent here: Initialize stops there,
    /// after the config and vehicle are set; the vehicle and flag art handed to the renderer are
    /// plain-colour bitmaps.
    /// </summary>
    public class VehicleFrameTests
    {
        private static readonly SKColor VehicleColor = new SKColor(0, 128, 0);
        private static readonly SKColor FlagColor = new SKColor(255, 0, 0);

        private static void InitializeWithoutWpf(AnimationEngine engine, AnimationConfig config, SKBitmap machine)
        {
            try
            {
                engine.Initialize(config, machine);
            }
            catch (System.IO.FileNotFoundException e) when (e.FileName.StartsWith("Presentation"))
            {
            }
        }

        [Fact]
        public void SteppedEngine_FrameShowsVehicleFlagAndDaisies()
        {
            var config = new AnimationConfig(WomensDayVehicleTypeEnum.Tank) { VehicleAutoCallIntervalSeconds = 1 };
            var machine = new SKBitmap(250, 180);
            machine.Erase(VehicleColor);
            using var flag = new SKBitmap(64, 48);
            flag.Erase(FlagColor);

            using var engine = new AnimationEngine();
            InitializeWithoutWpf(engine, config, machine);
            engine.Start();
            for (int i = 0; i < 100; i++)
                engine.Update(0.1, 800, 600);

            var state = engine.GetAnimationState();
            var vehicle = state.Vehicle;
            Assert.NotNull(vehicle);
            Assert.InRange(vehicle.X, 0, 550);
            Assert.NotEmpty(state.SmokeParticles);

            using var renderer = new SkRenderer();
            renderer.Initialize(config);
            renderer.SetMachineBitmap(machine);
            renderer.SetFlagBitmap(flag);
            using var frame = new SKBitmap(800, 600);
            using (var canvas = new SKCanvas(frame))
            {
                canvas.Clear(SKColors.Transparent);
                renderer.Render(canvas, 1, 1, vehicle, state.SmokeParticles);
            }

            int vx = (int)vehicle.X, vy = (int)vehicle.Y;
            Assert.Equal(VehicleColor, frame.GetPixel(vx + 230, vy + 100));
            Assert.Equal(0, frame.GetPixel(vx + 400, vy + 100).Alpha);

            // Flag: anchored at the vehicle's centre plus the tank's offset, on its top edge.
            int flagPixels = 0;
            for (int x = vx + 15; x < vx + 95; x++)
                for (int y = vy; y < vy + 65; y++)
                    if (frame.GetPixel(x, y) == FlagColor)
                        flagPixels++;
            Assert.True(flagPixels > 2000, $"flag pixels: {flagPixels}");

            // The newest daisy is drawn last and at full opacity: its centre shows its colour.
            var daisy = state.SmokeParticles.Last();
            Assert.Equal(daisy.CenterColor, frame.GetPixel((int)daisy.X, (int)daisy.Y));
        }

        [Fact]
        public void AutoCall_CountsOnlyIdleTime_AndCrossingEndsPastRightEdge()
        {
            var config = new AnimationConfig(WomensDayVehicleTypeEnum.Ship) { VehicleAutoCallIntervalSeconds = 1 };
            using var engine = new AnimationEngine();
            InitializeWithoutWpf(engine, config, null);
            var states = new List<bool>();
            engine.VehicleStateChanged += states.Add;
            engine.Start();

            engine.Update(0.5, 800, 600);
            Assert.Null(engine.GetAnimationState().Vehicle);
            engine.Update(0.5, 800, 600);
            Assert.True(engine.IsVehicleRunning);
            Assert.True(states.Last());

            // 800 px canvas: from -300 to 1100 at 1400 / 32 px/s, so the crossing takes 32 s.
            float lastX = float.MinValue;
            int steps = 0;
            while (engine.IsVehicleRunning && steps++ < 100)
            {
                lastX = engine.GetAnimationState().Vehicle.BaseX;
                engine.Update(0.5, 800, 600);
            }
            Assert.InRange(steps, 60, 70);
            Assert.True(lastX < 1100);
            Assert.False(states.Last());
            Assert.Empty(engine.GetAnimationState().SmokeParticles);

            // The countdown stood still during the crossing: the next vehicle comes a full
            // interval later.
            engine.Update(0.5, 800, 600);
            Assert.False(engine.IsVehicleRunning);
            engine.Update(0.5, 800, 600);
            Assert.True(engine.IsVehicleRunning);
        }

        [Fact]
        public void FlagStrips_CoverTheWholeBitmapWithoutGaps()
        {
            using var flag = new SKBitmap(64, 48);
            var strategy = new WaveFlagSegmentStrategy();
            var options = new FlagRenderOptions { SegmentsCount = 12 };

            var sources = Enumerable.Range(0, 12)
                .Select(i => strategy.CalculateSegment(i, 12, 0, 0, 80, 50, 0, options, flag).SourceRect)
                .ToList();

            Assert.Equal(0, sources[0].Left);
            for (int i = 1; i < sources.Count; i++)
                Assert.Equal(sources[i - 1].Right, sources[i].Left, 3);
            Assert.Equal(64, sources[^1].Right, 3);
        }
    }
}
