/*
 * Binds the SendError command to a handler that sends an error registration in the background with
 * the result message box turned off. The command is enabled only while the logger holds more
 * exceptions than it did at the last send. The count starts at -1, so even with no exceptions -1 <
 * 0 allows one send. The command parameter is parsed into an action and an optional client, mods
 * and corrupted mod.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Talritra.Application.Handler;
using Talritra.Model;

namespace Talritra.CAT.Handler
{
	public class SendError : WindowHandler
	{
		private int LastExceptionsCount;

		private Sender Sender;

		public SendError()
		{
			LastExceptionsCount = -1;

			Sender = new Sender {DoShowResultMessageBox = false};
			Bindings = new List<CommandBinding>
			{
				new CommandBinding(Commands.SendError, OnSendError, OnCanSendError)
			};
		}

		public override void Dispose()
		{
			Sender = null;

			base.Dispose();
		}

		public bool CanSendError => LastExceptionsCount < Logger.Exceptions.Count;

		private void OnCanSendError(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = CanSendError;
		}

		private void OnSendError(object sender, ExecutedRoutedEventArgs e)
		{
			try
			{
				if (CanSendError)
				{
					// Recorded before sending, so even a failed send disables the command until a
					// new exception is logged.
					LastExceptionsCount = Logger.Exceptions.Count;

					Parse(e.Parameter,
						out var action, out var clients, out var mods, out var corruptedMod);

					// The error hash passed here is always 0.
					var model = Factory.Error.Most.Game.Generate(action, 0, clients, mods, corruptedMod);
					Sender.Run(model);
				}
			}
			catch (Exception exception)
			{
				Logger.Log(exception);
			}
		}

		private void Parse(object data, out string action, out IEnumerable<Client> clients,
			out IEnumerable<string> mods, out string corruptedMod)
		{
			// A null or unrecognized parameter leaves all four outputs null.
			action = null;
			clients = null;
			mods = null;
			corruptedMod = null;

			if (data is string raw)
			{
				action = raw;
				return;
			}

			// A client tuple turns into a one-item clients list.
			if (data is Tuple<string, Client> modClient)
			{
				action = modClient.Item1;
				clients = new List<Client> {modClient.Item2};
				return;
			}

			if (data is Tuple<string, Client, IEnumerable<string>, string> modClientMods)
			{
				action = modClientMods.Item1;
				clients = new List<Client> {modClientMods.Item2};
				mods = modClientMods.Item3;
				corruptedMod = modClientMods.Item4;
				return;
			}
		}
	}
}
