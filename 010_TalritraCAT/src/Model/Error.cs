/*
 * Event named "Error", which carries the action passed in.
 */
namespace Talritra.CAT.Model
{
	public class Error : Event
	{
		public const string EventName = "Error";

		public Error(string action)
			: base(EventName, action)
		{
		}
	}
}
