/*
 * Mutable float pair whose constructor sets both components together.
 */
namespace Most.WomensDayAnimation.Services.Core.DTO
{
	public struct Vector2
	{
		public float X { get; set; }
		public float Y { get; set; }

		public Vector2(float x, float y)
		{
			X = x;
			Y = y;
		}
	}
}
