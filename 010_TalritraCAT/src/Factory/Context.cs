using Talritra.CAT.Handler;

namespace Talritra.CAT.Factory
{
	public static class Context
	{
		/// <summary>
		/// Creates both handlers, and so both command bindings, together.
		/// </summary>
		public static Handlers Handler()
		{
			return new Handlers
			{
				SendLog = new Handler.SendLog(),
				SendError = new Handler.SendError()
			};
		}
	}
}
