using Talritra.CAT.Handler;

namespace Talritra.CAT.Factory
{
	public static class Context
	{
		/// <summary>
		/// Creates all handlers, and so all command bindings, together.
		/// </summary>
		public static Handlers Handler()
		{
			return new Handlers
			{
				SendLog = new Handler.SendLog(),
				SendError = new Handler.SendError(),
				ModsWasInstalled = new Handler.ModsWasInstalled()
			};
		}
	}
}
