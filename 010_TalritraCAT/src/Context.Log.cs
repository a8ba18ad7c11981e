/*
 * Holds the application-wide set of command handlers in one static field.
 */
namespace Talritra.CAT
{
	public static class Context
	{
		public static Handlers Handler;
	}
}
