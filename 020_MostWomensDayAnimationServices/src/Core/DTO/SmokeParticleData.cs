/*
 * Mutable per-particle smoke state. Every value starts at zero or the default DateTime except
 * CenterColor, which starts as the opaque color with channels 200, 220 and 50.
 */
using System;
using SkiaSharp;

namespace Most.WomensDayAnimation.Services.Core.DTO
{
	public class SmokeParticleData
	{
		public float X { get; set; }
		public float Y { get; set; }
		public float Size { get; set; }
		public float Life { get; set; }
		public float SpeedX { get; set; }
		public float SpeedY { get; set; }
		public float GrowthRate { get; set; }
		public float Rotation { get; set; }
		public float RotationSpeed { get; set; }
		public float TurbulencePhase { get; set; }
		public DateTime CreationTime { get; set; }

		public SKColor CenterColor { get; set; } = new SKColor(200, 220, 50);
	}
}
