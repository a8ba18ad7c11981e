/*
 * Snapshot that joins vehicle data, a read-only smoke particle list and whether the vehicle is
 * running.
 */
using System.Collections.Generic;
using Most.WomensDayAnimation.Services.Core.DTO;

namespace Most.WomensDayAnimation.Services.Core.Interfaces
{
	public class AnimationState
	{
		public VehicleData Vehicle { get; set; }
		public IReadOnlyList<SmokeParticleData> SmokeParticles { get; set; }
		public bool IsVehicleRunning { get; set; }
	}
}
