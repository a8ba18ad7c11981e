/*
 * Holds an event's name, action and hash code, plus its creation time as a Unix date string taken
 * from the UTC clock in the constructor.
 */
using Talritra.Factory;
using System;

namespace Talritra.CAT.Model
{
	public class Event
	{
		public string Name { get; private set; }
		public string Action { get; private set; }
		public string Time { get; private set; }
		public int HashCode { get; set; }

		public Event(string name, string action)
		{
			Name = name;
			Action = action;
			Time = UnixDate.Generate(DateTime.UtcNow).ToString();
		}
	}
}
