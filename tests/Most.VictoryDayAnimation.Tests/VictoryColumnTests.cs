using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Most.VictoryDayAnimation.Config;
using Most.VictoryDayAnimation.Services.Core.Interfaces;
using Most.VictoryDayAnimation.Services.Engine;
using Most.VictoryDayAnimation.Services.Rendering;
using Most.VictoryDayAnimation.ViewModels;
using SkiaSharp;
using Xunit;

namespace Most.VictoryDayAnimation.Tests
{
    /// <summary>
    /// The Victory Day column as AnimationService joins it (engine, view model, SkRenderer), without the
    /// WPF host: no sound service or a silent one, and the renderer is handed plain bitmaps in place of the service's
    /// loaded or drawn ones.
    /// </summary>
    public class VictoryColumnTests
    {
        private const double Frame = 1.0 / 30;
        private const int Width = 1280;
        private const int Height = 720;

        private static MainViewModel CreateColumn(AnimationConfig config, SkRenderer renderer, ISoundService sound = null)
        {
            var engine = new AnimationEngine(sound, renderer);
            var viewModel = new MainViewModel(config, engine);
            try
            {
                engine.Initialize(config, null);
            }
            catch (FileNotFoundException ex) when (ex.FileName != null && ex.FileName.StartsWith("Presentation"))
            {
                // WPF is not on this machine: VehicleService's own image lookups (Application.GetResourceStream,
                // BitmapImage) throw after the config and vehicle sizes are set. Those bitmaps are never drawn.
            }
            return viewModel;
        }

        private static void Step(MainViewModel viewModel, double seconds)
        {
            for (int i = 0; i < (int)Math.Round(seconds / Frame); i++)
            {
                viewModel.UpdateAnimation(Frame, Width, Height);
            }
        }

        [Theory]
        [InlineData(VehicleTypeEnum.Tank)]
        [InlineData(VehicleTypeEnum.Ship)]
        public void AutoCalledColumn_IsDrawnWithFlagAndSmoke(VehicleTypeEnum type)
        {
            var config = new AnimationConfig(type);
            using var renderer = new SkRenderer();
            var viewModel = CreateColumn(config, renderer);
            using var leader = new SKBitmap((int)config.LeaderWidth, (int)config.LeaderHeight);
            leader.Erase(SKColors.DarkGray);
            using var flag = new SKBitmap(64, 48);
            flag.Erase(SKColors.Red);
            renderer.Initialize(config);
            renderer.SetLeaderBitmap(leader);
            renderer.SetFlagBitmap(flag);

            viewModel.StartAnimation();
            Step(viewModel, config.VehicleAutoCallIntervalSeconds + 15);

            var state = viewModel.GetAnimationState();
            var vehicle = Assert.Single(state.Vehicles);
            Assert.True(viewModel.IsVehicleRunning);
            Assert.Equal(type == VehicleTypeEnum.Tank ? config.LeaderWidth : config.ShipLeaderWidth, vehicle.Width);
            Assert.Equal(type == VehicleTypeEnum.Tank ? config.TankFlagWidth : config.ShipFlagWidth, vehicle.FlagWidth);

            using var frame = new SKBitmap(Width, Height);
            using (var canvas = new SKCanvas(frame))
            {
                canvas.Clear(SKColors.Transparent);
                renderer.Render(canvas, 1.0, 1.0, state.Vehicles, state.SmokeParticles);
            }

            // The vehicle body away from its flag and smoke, and nothing ahead of it.
            Assert.Equal(SKColors.DarkGray, frame.GetPixel((int)(vehicle.X + vehicle.Width - 20), (int)(vehicle.Y + vehicle.Height - 20)));
            Assert.Equal(0, frame.GetPixel((int)(vehicle.X + vehicle.Width + 20), (int)(vehicle.Y + vehicle.Height / 2)).Alpha);

            // The middle of the waving flag.
            SKColor flagPixel = frame.GetPixel(
                (int)(vehicle.X + vehicle.Width / 2 + vehicle.FlagOffsetX + vehicle.FlagWidth / 2),
                (int)(vehicle.Y + vehicle.FlagOffsetY + vehicle.FlagHeight / 2));
            Assert.True(flagPixel.Red > 200 && flagPixel.Green < 60 && flagPixel.Blue < 60, flagPixel.ToString());

            // The newest smoke puff darkens whatever lies under it.
            var smoke = state.SmokeParticles.Last();
            SKColor smokePixel = frame.GetPixel((int)smoke.X, (int)smoke.Y);
            Assert.True(Math.Max(smokePixel.Red, Math.Max(smokePixel.Green, smokePixel.Blue)) < 200, smokePixel.ToString());
        }

        /// <summary>
        /// A sound that loads at once and plays silently.
        /// </summary>
        private sealed class LoadedSound : ISoundService
        {
            public Task<bool> LoadAsync(string soundPath) => Task.FromResult(true);
            public void PlayWithFade(double targetVolume, double fadeInDuration) { }
            public void StopWithFade(double fadeOutDuration) { }
            public void StopImmediate() { }
            public void SetVolume(double volume) { }
            public bool IsLoaded => true;
            public bool IsPlaying => false;
            public void Dispose() { }
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void CalledColumn_EndsPastTheRightEdge(bool withSound)
        {
            var config = new AnimationConfig(VehicleTypeEnum.Tank);
            using var renderer = new SkRenderer();
            // With a sound, the column runs while the sound plays, not after it.
            var viewModel = CreateColumn(config, renderer, withSound ? new LoadedSound() : null);
            viewModel.StartAnimation();

            viewModel.CallVehicleCommand.Execute(null);
            Step(viewModel, 1);

            Assert.True(viewModel.IsVehicleRunning);
            Assert.False(viewModel.CallVehicleCommand.CanExecute(null));
            Assert.NotEmpty(viewModel.GetAnimationState().SmokeParticles);

            // 32 s for a tank to cross from -500 to width + 400.
            Step(viewModel, 32);

            var state = viewModel.GetAnimationState();
            Assert.Empty(state.Vehicles);
            Assert.Empty(state.SmokeParticles);
            Assert.False(viewModel.IsVehicleRunning);
            Assert.True(viewModel.CallVehicleCommand.CanExecute(null));
        }
    }
}
