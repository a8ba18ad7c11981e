using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Most.CosmonauticsDay.Config;
using Most.CosmonauticsDay.Services.Core.DTO;
using Most.CosmonauticsDay.Services.Core.Interfaces;
using Most.CosmonauticsDay.Services.Engine;
using Most.CosmonauticsDay.Services.Flame;
using Most.CosmonauticsDay.Services.Rendering;
using Most.CosmonauticsDay.Services.Rocket;
using Most.CosmonauticsDay.Services.Smoke;
using Most.CosmonauticsDay.Services.Sound;
using SkiaSharp;
using Xunit;

namespace Most.CosmonauticsDay.Tests
{
    // The engine and the renderer are wired as AnimationService wires them; only the parts that need the
    // WPF runtime (MediaPlayer behind SoundService, SKElement, the pack-URI rocket image) are left out.
    public class RocketAnimationTests
    {
        // SoundService wraps a WPF MediaPlayer, which does not run here: a sound that never loads.
        private sealed class NoSound : ISoundService
        {
            public Task<bool> LoadAsync(string soundPath) => Task.FromResult(false);
            public void PlayWithFade(double targetVolume, double fadeInDuration) { }
            public void StopWithFade(double fadeOutDuration) { }
            public void StopImmediate() { }
            public void SetVolume(double volume) { }
            public bool IsLoaded => false;
            public bool IsPlaying => false;
            public void Dispose() { }
        }

        [Fact]
        public void LaunchedRocket_IsDrawnWithItsFlame()
        {
            var config = new AnimationConfig();
            var flame = new FlameColorController(config.FlameColors);
            var rocketService = new RocketService(config, new SmokeEmitter(), flame);
            var engine = new AnimationEngine(rocketService, flame, new NoSound(), new VolumeController());
            var renderer = new SkRenderer(config);

            // AnimationService's fallback rocket: a gray rectangle of the configured size.
            var rocketBitmap = new SKBitmap((int)config.RocketWidth, (int)config.RocketHeight);
            using (var c = new SKCanvas(rocketBitmap))
                c.Clear(SKColors.Gray);
            engine.Initialize(config, rocketBitmap);
            renderer.SetRocketBitmap(rocketBitmap);

            var states = new List<bool>();
            engine.RocketStateChanged += states.Add;
            engine.Start();
            Assert.Equal(new[] { true }, states);

            // Pre-smoke and vibration at the default time scale take 23 s; then 3 s of ascent.
            for (int i = 0; i < 60 * 26; i++)
                engine.Update(1 / 60.0, 800, 600);

            RocketRenderData state = engine.GetState();
            RocketData rocket = state.Rocket;
            Assert.Equal(RocketPhase.Ascent, rocket.Phase);

            using (var frame = new SKBitmap(800, 600))
            using (var canvas = new SKCanvas(frame))
            {
                canvas.Clear(SKColors.Transparent);
                renderer.Render(canvas, 1.0, 1.0, state);
                canvas.Flush();

                int x = (int)(rocket.X + rocket.VibrationOffsetX);
                int y = (int)(rocket.Y + rocket.VibrationOffsetY);
                Assert.Equal(SKColors.Gray, frame.GetPixel(x, y - (int)(rocket.Height / 2)));
                SKColor flamePixel = frame.GetPixel(x, y + 10);
                Assert.True(flamePixel.Alpha > 0, "no flame under the rocket");
                Assert.NotEqual(SKColors.Gray, flamePixel);
                Assert.Equal(0, frame.GetPixel(10, 10).Alpha);
            }

            engine.Dispose();
            renderer.Dispose();
        }

        [Fact]
        public void Ascent_FollowsConfiguredDurations()
        {
            var config = new AnimationConfig
            {
                TimeScale = 1.0,
                PreLaunchSmokeDuration = 1.0,
                VibrationDuration = 1.0,
                AscentPhaseDuration = 2.0,
                FlightPhaseDuration = 2.0
            };
            var rocketService = new RocketService(config, new SmokeEmitter(), new FlameColorController(config.FlameColors));
            rocketService.Start(800, 600);
            const double step = 0.125;
            while (rocketService.CurrentPhase != RocketPhase.Ascent)
                rocketService.Update(step, 800, 600);

            // Halfway through the 2 s ascent: eased 0.75 of the way from the minimum to the maximum speed.
            for (int i = 0; i < 8; i++)
                rocketService.Update(step, 800, 600);
            Assert.Equal(50f + 350f * 0.75f, rocketService.GetRocketData().VerticalSpeed, 3);

            // Above the top edge at 2.5 s, but the fade-out (half the 2 s flight) lasts until 3 s.
            for (int i = 0; i < 12; i++)
                rocketService.Update(step, 800, 600);
            RocketData rocket = rocketService.GetRocketData();
            Assert.True(rocket.Y + rocket.Height < -50);
            Assert.True(rocketService.IsActive);

            for (int i = 0; i < 4; i++)
                rocketService.Update(step, 800, 600);
            Assert.False(rocketService.IsActive);
            rocketService.Dispose();
        }
    }
}
