/*
 * Event named "Log", which carries the action passed in.
 */
namespace Talritra.CAT.Model
{
	public class Log : Event
	{
		public const string EventName = "Log";

		public Log(string action)
			: base(EventName, action)
		{
		}
	}
}
