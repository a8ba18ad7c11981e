using System;
using System.Collections.Generic;
using System.Windows.Input;
using Talritra.Application.Handler;

namespace Talritra.CAT.Handler
{
	public class ModsWasInstalled : WindowHandler
	{
		private Sender Sender;

		public ModsWasInstalled()
		{
			// The event is only registered: no log archive and no result dialog.
			Sender = new Sender {DoShowResultMessageBox = false, DoUpload = false};
			Bindings = new List<CommandBinding>
			{
				new CommandBinding(Commands.ModsWasInstalled, OnModsWasInstalled)
			};
		}

		public override void Dispose()
		{
			Sender = null;

			base.Dispose();
		}

		/// <summary>
		/// The parameter is the registration built by Factory.Action.ModsWasInstalled.
		/// </summary>
		private void OnModsWasInstalled(object sender, ExecutedRoutedEventArgs e)
		{
			try
			{
				if (e.Parameter is Model.Registration model)
				{
					Sender.Run(model);
				}
			}
			catch (Exception exception)
			{
				Logger.Log(exception);
			}
		}
	}
}
