/*
 * Holds the JSON media type used for registration HTTP bodies.
 */
namespace Talritra.CAT.Model
{
	public static class Json
	{
		public const string ContentType = "application/json";
	}
}
