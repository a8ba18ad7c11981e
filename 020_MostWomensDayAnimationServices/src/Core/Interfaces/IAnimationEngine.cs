/*
 * Disposable engine contract. It is set up with a config and a bitmap, then started, stopped,
 * paused and resumed. Each update receives elapsed time and canvas size, and a bool event reports
 * vehicle state changes.
 */
using System;
using SkiaSharp;
using Most.WomensDayAnimation.Config;
using Most.WomensDayAnimation.Services.Core.DTO;

namespace Most.WomensDayAnimation.Services.Core.Interfaces
{
	public interface IAnimationEngine : IDisposable
	{
		void Initialize(AnimationConfig config, SKBitmap machineBitmap);

		void Start();

		void Stop();

		void Pause();

		void Resume();

		void Update(double deltaTime, double canvasWidth, double canvasHeight);

		void RequestVehicle();

		bool IsVehicleRunning { get; }

		AnimationState GetAnimationState();

		void SetVehicleVolumeProvider(Func<double> volumeProvider);

		event System.Action<bool> VehicleStateChanged;
	}
}
