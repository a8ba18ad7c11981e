/*
 * Disposable vehicle contract: set up with a config and a bitmap, start across a canvas of given
 * size, stop, reset and advance by elapsed time. It exposes vehicle data, smoke particles, a flag
 * bitmap, a running flag, and start and finish events.
 */
using SkiaSharp;
using System;
using Most.WomensDayAnimation.Config;
using Most.WomensDayAnimation.Services.Core.DTO;
using System.Collections.Generic;

namespace Most.WomensDayAnimation.Services.Core.Interfaces
{
	/// <summary>
	/// 运输工具服务接口
	/// </summary>
	public interface IVehicleService : IDisposable
	{
		void Initialize(AnimationConfig config, SKBitmap vehicleBitmap);

		void StartVehicle(double canvasWidth, double canvasHeight);

		void StopVehicle();

		void Reset();

		void Update(double deltaTime, double canvasWidth, double canvasHeight);

		VehicleData GetVehicleData();

		IReadOnlyList<SmokeParticleData> GetSmokeParticles();

		bool IsRunning { get; }

		SKBitmap GetFlagBitmap();

		event Action VehicleStarted;
		event Action VehicleFinished;
	}
}
