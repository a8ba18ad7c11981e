/*
 * Holds one shared instance of each command, so bindings and the code that executes a command
 * refer to the same object.
 */
using System.Windows.Input;
using Talritra.CAT.Command;

namespace Talritra.CAT
{
	public static class Commands
	{
		public static ICommand SendLog { get; } = new SendLogCommand();
		public static ICommand SendError { get; } = new SendErrorCommand();
		public static ICommand ModsWasInstalled { get; } = new ModsWasInstalledCommand();
		public static ICommand LogWasSent { get; } = new LogWasSentCommand();
	}
}
