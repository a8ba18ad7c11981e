/*
 * Command handlers for the client list in a WPF window. Each class binds routed game commands to
 * its methods in the constructor and works on a Clients model assigned from outside, which is
 * cleared on Dispose. The handlers activate a client, add clients by auto-detection or a folder
 * picker, and exclude a client while keeping at least one entry and an active selection. They also
 * start the active client's game process, switch to it or restart it. ExcludeClient and RunClient
 * leave the exclude decision and the restart to derived classes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Input;

using Talritra.Application.Interfaces;
using Talritra.Application.Handler;
using Talritra.Extensions;
using Talritra.Storage;

using Most.Engine.Factory.Model;
using TalritraLogger = Talritra.Logger;
using CannotRemovePath = Talritra.CannotRemovePath;
using TalritraProcess = Talritra.Process;

namespace Most.Engine.Handler.Model
{
	public class ActivateClient : WindowHandler
	{
		public ActivateClient()
		{
			Bindings = new List<CommandBinding> { new CommandBinding(Game.Commands.ActivateClientCommand, OnActivateClient) };
		}

		protected void OnActivateClient(object sender, ExecutedRoutedEventArgs e)
		{
			// A command parameter that is not a client is ignored.
			var client = e.Parameter as Engine.Model.Client;
			if (!(client is null))
			{
				client.IsActive = true;
			}
		}
	}
	public class AppendClient : WindowHandler
	{
		/// <summary>
		/// Static, so the last chosen folder is shared by every AppendClient instance for the life
		/// of the process.
		/// </summary>
		protected static string PreviousPath = string.Empty;
		/// <summary>
		/// Resolved from the service locator on every use, not cached.
		/// </summary>
		protected IDialogService _dialogService => Talritra.ServiceLocator.GetService<IDialogService>();

		public AppendClient()
		{
			Bindings = new List<CommandBinding>
			{
				new CommandBinding(Game.Commands.AutoDetectClientsCommand, OnAutoDetectClients),
				new CommandBinding(Game.Commands.AppendClientCommand, OnAppendClient)
			};
		}

		public override void Dispose()
		{
			Model = null;
			base.Dispose();
		}

		public Engine.Model.Clients Model { get; set; }

		private async void OnAutoDetectClients(object sender, ExecutedRoutedEventArgs e)
		{
			// Detection runs under a loading dialog, and the selection is fixed up afterwards on
			// the UI dispatcher.
			await _dialogService.ShowLoadingProgressAsync(AutoDetectClients, Talritra.Resources.Message("Most.Client.AutoDetect.Loading.Message"));
			await System.Windows.Application.Current.Dispatcher.InvokeAsync(EnsureClientSelection);
		}

		private void AutoDetectClients()
		{
			try
			{
				// Game state is reset before the detected paths are enumerated. Each path goes
				// through Client.Add, which reuses clients already in the model.
				Talritra.Game.Reset();
				Talritra.Game.Paths.ForEach(path => Client.Add(Model, path));
			}
			catch (Exception exception)
			{
				TalritraLogger.Log("Ошибка при поиске клиентов игры", exception);
			}
		}

		/// <summary>
		/// Afterwards the list is never empty, and an active placeholder is replaced by the first
		/// real client if one exists.
		/// </summary>
		private void EnsureClientSelection()
		{
			if (Model.Count == 0)
			{
				Client.AddEmpty(Model);
				return;
			}

			if (!Model.Active.IsEmpty)
			{
				return;
			}

			var clientToSelect = Model.FirstOrDefault(client => !client.IsEmpty);
			if (!(clientToSelect is null))
			{
				clientToSelect.IsActive = true;
			}
		}

		protected virtual void OnAppendClient(object sender, ExecutedRoutedEventArgs e)
		{
			using (var dialog = new FolderBrowserDialog())
			{
				dialog.ShowNewFolderButton = false;
				dialog.Description = Talritra.Resources.Message("Most.Client.Append.Title.Message");
				dialog.SelectedPath = PreviousPath;
				// New clients are added as active. A null result means no game client was found at
				// that folder, so a message is shown; cancelling the dialog shows nothing.
				if (dialog.ShowDialog() == DialogResult.OK && Client.Add(Model, dialog.SelectedPath, true) is null)
				{
					System.Windows.MessageBox.Show(
						Talritra.Resources.Format("Most.Client.Error.NoClient.Format", dialog.SelectedPath),
						Talritra.Resources.Message("Most.Client.Append.Title.Message"));
				}

				// Stored whatever the dialog result, so the next dialog opens at the same folder.
				PreviousPath = dialog.SelectedPath;
			}
		}
	}

	public abstract class ExcludeClient : MessageBoxHandler
	{
		public ExcludeClient()
		{
			Bindings = new List<CommandBinding> { new CommandBinding(Game.Commands.ExcludeClientCommand, OnExcludeClient) };
		}

		public override void Dispose()
		{
			Model = null;
			base.Dispose();
		}

		public Engine.Model.Clients Model { get; set; }

		private void OnExcludeClient(object sender, ExecutedRoutedEventArgs e)
		{
			try
			{
				var client = e?.Parameter as Engine.Model.Client;
				// Read before Exclude, since the derived class may remove the client from the
				// model there.
				var wasSelected = client.IsActive;

				if (!Exclude(client))
				{
					return;
				}

				// An emptied list gets a placeholder so the view always has at least one entry.
				if (Model.Count == 0)
				{
					Client.AddEmpty(Model);
				}

				// A new client is chosen only when the excluded one was active, and the choice is
				// the first non-empty client.
				if (!wasSelected)
				{
					return;
				}

				var clientToSelect = Model.Where(cl => !cl.IsEmpty).FirstOrDefault();
				if (!(clientToSelect is null))
				{
					clientToSelect.IsActive = true;
				}
			}
			catch (Exception exception)
			{
				TalritraLogger.Log(new Exception("ExcludeClient failed", exception));
			}
		}

		protected void Remove(Engine.Model.Client client)
		{
			// The local names are crossed: modsPath holds PathResMods and resModsPath holds
			// PathMods. Both folders are cleared, so the order has no effect.
			var modsPath = client?.Extensions?.PathResMods;
			var resModsPath = client?.Extensions?.PathMods;

			try
			{
				TalritraLogger.Log($"Removing '{modsPath}' and '{resModsPath}'");
				// The client leaves the model before its folders are cleared, so a folder error
				// still leaves it out of the list. Both paths are logged with the same exception.
				Model?.Remove(client);
				Folder.ClearByRemoveAndCreate(modsPath);
				Folder.ClearByRemoveAndCreate(resModsPath);
			}
			catch (Exception e)
			{
				TalritraLogger.Log(new CannotRemovePath(modsPath, e));
				TalritraLogger.Log(new CannotRemovePath(resModsPath, e));
			}
		}

		/// <summary>
		/// Returns true only when the client was actually excluded; false stops the selection
		/// fix-up.
		/// </summary>
		protected abstract bool Exclude(Engine.Model.Client client);
	}

	public abstract class RunClient : MessageBoxHandler
	{
		/// <summary>
		/// Guards against a second launch. It is set before starting and reset on every failure
		/// path, and stays true after a successful start because the application then shuts down.
		/// </summary>
		protected bool IsClientAlreadyRunning = false;

		public RunClient()
		{
			Bindings = new List<CommandBinding>
			{
				new CommandBinding(Game.Commands.Play, OnRunClient),
				new CommandBinding(Game.Commands.InstallClient, OnInstallClient)
			};
		}

		public override void Dispose()
		{
			Model = null;
			base.Dispose();
		}

		public Engine.Model.Clients Model { get; set; }

		/// <summary>
		/// Running always targets the model's active client, not the command parameter.
		/// </summary>
		private Engine.Model.Client Client => Model?.Active;

		private void OnRunClient(object sender, ExecutedRoutedEventArgs e)
		{
			try
			{
				var client = Client;
				var arguments = e.Parameter as string;
				if (!IsClientAlreadyRunning && !(client is null))
				{
					// A running client is restarted through the derived class when arguments are
					// given; otherwise its window is brought forward.
					if (TalritraProcess.IsRunning(client.Executables, out var process))
					{
						if (!string.IsNullOrEmpty(arguments))
						{
							RestartClient(process, client, arguments);
							return;
						}

						SwitchToClient(process);
						return;
					}

					StartClient(client, arguments);
				}
			}
			catch (Exception exception)
			{
				TalritraLogger.Log(new ApplicationException("RunClient failed", exception));
			}
		}

		private void OnInstallClient(object sender, ExecutedRoutedEventArgs e)
		{
			try
			{
				// With the game center installed, the active client is started and this
				// application stays open. Otherwise the game's web page opens through the shell.
				if (Talritra.TalritraGameCenter.Executable.IsInstalled)
				{
					StartClient(Client, shutdown: false);
					return;
				}

				System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(@"https://game-portal.example/ru/content/game/") { UseShellExecute = true });
			}
			catch (Exception exception)
			{
				TalritraLogger.Log(new ApplicationException("Install client failed", exception));
			}
		}

		protected void StartClient(Engine.Model.Client client, string arguments = null, bool shutdown = true)
		{
			try
			{
				IsClientAlreadyRunning = true;

				string path;
				// Placeholders start the game center. Clients with a launcher use the game center
				// API path on that platform and the launcher path otherwise. All other clients run
				// the runner executable.
				if (client.IsEmpty)
				{
					path = Talritra.TalritraGameCenter.Executable.FullPath;
				}
				else if (client.HasLauncher)
				{
					path = client.Platform == Talritra.Model.PlatformType.TalritraGameCenter ? client.Runner.GameCenterAPIPath : client.LauncherPath;
				}
				else
				{
					path = client.Runner.FullPath;
				}

				// With no path to run, the guard is cleared and nothing starts.
				if (string.IsNullOrEmpty(path))
				{
					IsClientAlreadyRunning = false;
					return;
				}

				TalritraLogger.Log($"Run: {path}");
				var process = new System.Diagnostics.Process
				{
					StartInfo = new ProcessStartInfo(path)
					{
						WorkingDirectory = System.IO.Path.GetDirectoryName(path),
						Arguments = arguments
					}
				};
				// The application shuts down only when a new process started and shutdown was
				// requested. Otherwise the guard is cleared so another run is allowed.
				if (process.Start() && shutdown)
				{
					System.Windows.Application.Current?.Shutdown();
				}
				else
				{
					IsClientAlreadyRunning = false;
				}
			}
			catch (Exception exception)
			{
				IsClientAlreadyRunning = false;
				TalritraLogger.Log(new ApplicationException("StartClient failed", exception));
			}
		}

		protected void SwitchToClient(System.Diagnostics.Process process)
		{
			try
			{
				IsClientAlreadyRunning = true;
				TalritraLogger.Log($"Switch to '{process.ProcessName}'");
				TalritraProcess.SwitchTo(process);
				// This application closes once focus has been handed to the running game.
				System.Windows.Application.Current?.Shutdown();
			}
			catch (Exception exception)
			{
				IsClientAlreadyRunning = false;
				TalritraLogger.Log(new ApplicationException("SwitchToClient failed", exception));
			}
		}

		protected abstract void RestartClient(System.Diagnostics.Process process, Engine.Model.Client client, string arguments);
	}
}
