/*
 * Declares the command types: three routed commands owned by Window, each named after its action,
 * and a relay command that Sender executes with the send result.
 */
using System.Windows;
using System.Windows.Input;

namespace Talritra.CAT.Command
{
	public class LogWasSentCommand : RelayCommand
	{
	}

	public class SendErrorCommand : RoutedCommand
	{
		public SendErrorCommand()
			: base("SendError", typeof(Window))
		{
		}
	}

	public class SendLogCommand : RoutedCommand
	{
		public SendLogCommand()
			: base("SendLog", typeof(Window))
		{
		}
	}

	public class ModsWasInstalledCommand : RoutedCommand
	{
		public ModsWasInstalledCommand()
			: base("ModsWasInstalled", typeof(Window))
		{
		}
	}
}
