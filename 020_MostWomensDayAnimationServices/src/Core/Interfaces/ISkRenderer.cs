/*
 * Disposable renderer contract: it is initialized with a config and given machine and flag
 * bitmaps, then draws a vehicle and its smoke particles onto a canvas at separate horizontal and
 * vertical DPI scales.
 */
using System;
using SkiaSharp;
using Most.WomensDayAnimation.Config;
using Most.WomensDayAnimation.Services.Core.DTO;
using System.Collections.Generic;

namespace Most.WomensDayAnimation.Services.Core.Interfaces
{
	public interface ISkRenderer : IDisposable
	{
		void Initialize(AnimationConfig config);
		void SetMachineBitmap(SKBitmap bitmap);
		void SetFlagBitmap(SKBitmap bitmap); // 设置国旗图像
		void Render(
					SKCanvas canvas,
					double dpiScaleX,
					double dpiScaleY,
					VehicleData vehicle,
					IReadOnlyList<SmokeParticleData> smokeParticles
				);
	}
}
