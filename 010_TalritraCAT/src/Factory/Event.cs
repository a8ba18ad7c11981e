/*
 * Creates log and error events that carry an action and a hash code; every error overload ends in
 * the one taking both.
 */
using Talritra.Factory;
using System;
using Model = Talritra.CAT.Model;
using HashCode = Talritra.Factory.HashCode;
using Exception = System.Exception;

namespace Talritra.CAT.Factory
{
	public static class Event
	{
		public static class Log
		{
			public static Model.Log Generate(string action, int hashCode)
			{
				return new Model.Log(action)
				{
					HashCode = hashCode
				};
			}
		}

		public static class Error
		{
			public static Model.Error Generate(string action)
			{
				// An action alone gets int.MaxValue as its hash.
				return Event.Error.Generate(action, int.MaxValue);
			}

			public static Model.Error Generate(int hashCode)
			{
				// A hash alone leaves the action null.
				return Event.Error.Generate(null, hashCode);
			}

			public static Model.Error Generate(string action, int hashCode)
			{
				return new Model.Error(action)
				{
					HashCode = hashCode
				};
			}

			public static Model.Error Generate(Exception exception)
			{
				return Event.Error.Generate(null, exception);
			}

			public static Model.Error Generate(string action, Exception exception)
			{
				// The hash is derived from the exception by the shared HashCode factory, so both
				// exception overloads arrive here.
				var hashCode = HashCode.Generate(exception);

				return Event.Error.Generate(action, hashCode);
			}
		}
	}
}
