/*
 * Mutable snapshot of one vehicle's position, motion, vibration and flag values. Everything starts
 * at zero or the default DateTime except the flag values: vertical offset -40, width 80 and height
 * 60.
 */
using System;

namespace Most.WomensDayAnimation.Services.Core.DTO
{
	/// <summary>
	/// 运输工具数据传输对象
	/// </summary>
	public class VehicleData
	{
		public float X { get; set; }
		public float Y { get; set; }
		public float TargetX { get; set; }
		public float Speed { get; set; }
		public float Width { get; set; }
		public float Height { get; set; }
		public DateTime StartTime { get; set; }
		public float MovementProgress { get; set; }

		public float BaseX { get; set; }
		public float BaseY { get; set; }
		public float TravelDistance { get; set; }
		public float VibrationOffsetX { get; set; }
		public float VibrationOffsetY { get; set; }

		public float FlagOffsetX { get; set; }
		public float FlagOffsetY { get; set; } = -40f;
		public float FlagWavePhase { get; set; }
		public float FlagWidth { get; set; } = 80;
		public float FlagHeight { get; set; } = 60;
	}
}
