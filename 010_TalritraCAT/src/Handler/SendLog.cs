/*
 * Binds the SendLog command to a handler that packs, registers and uploads the log in the
 * background and then reports the result. It uses the same exception-count rule as the error
 * handler, starting at -1, so each new exception allows one more send.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Input;
using Talritra.CAT.Command;
using Talritra.Application.Handler;
using Talritra.Model;

namespace Talritra.CAT.Handler
{
	public class SendLog : WindowHandler
	{
		private int LastExceptionsCount;

		private Sender Sender;

		public SendLog()
		{
			LastExceptionsCount = -1;

			Sender = new Sender();
			Bindings = new List<CommandBinding>
			{
				new CommandBinding(Commands.SendLog, OnSendLog, OnCanSendLog)
			};
		}

		public override void Dispose()
		{
			Sender = null;

			base.Dispose();
		}

		public bool CanSendLog => LastExceptionsCount < Logger.Exceptions.Count;

		private void OnCanSendLog(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = CanSendLog;
		}

		private void OnSendLog(object sender, ExecutedRoutedEventArgs e)
		{
			try
			{
				if (CanSendLog)
				{
					LastExceptionsCount = Logger.Exceptions.Count;

					// The routed command's name, "SendLog" for this binding, becomes the event's
					// action.
					var action = (e.Command as RoutedCommand)?.Name;
					var clients = Convert(e.Parameter);

					var model = Factory.Log.Most.Game.Generate(action, 0, clients);
					Sender.Run(model);
				}
			}
			catch (Exception exception)
			{
				Logger.Log(exception);
			}
		}

		private IEnumerable<Client> Convert(object obj)
		{
			var list = new List<Client>();
			// Only the Client items of a sequence are kept; any other parameter, null included,
			// gives an empty list rather than null.
			if (obj is IEnumerable enumerable)
			{
				foreach (var o in enumerable)
				{
					if (o is Client client)
					{
						list.Add(client);
					}
				}
			}

			return list;
		}
	}
}
