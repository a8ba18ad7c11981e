/*
 * Sends one registration in the background, and optionally the packed log with it, while Handlers
 * groups the three command handlers. Sender.Run stores the model, clears the result and starts the
 * Worker base. Its OnWork override does the send, and its OnCompleted override reports the result
 * through the LogWasSent command unless DoShowResultMessageBox is off. Any exception during the
 * send is logged and leaves WasSentSuccessfully false.
 */
using System;
using System.Threading.Tasks;
using Talritra.Application.Background;
using Talritra.Storage;

namespace Talritra.CAT
{
	public class Handlers
	{
		public Handler.SendLog SendLog;
		public Handler.SendError SendError;
		public Handler.ModsWasInstalled ModsWasInstalled;
	}

	public class Sender : Worker
	{
		protected Model.Registration Model;

		public bool WasSentSuccessfully;

		public bool DoShowResultMessageBox = true;

		/// <summary>
		/// Off for events that are only registered, without packing and uploading the log.
		/// </summary>
		public bool DoUpload = true;

		public Sender()
			: base("CAT.Sender")
		{
		}

		public void Run(Model.Registration model)
		{
			Model = model;
			WasSentSuccessfully = false;

			Run();
		}

		protected override void OnWork(object sender, System.ComponentModel.DoWorkEventArgs e)
		{
			WasSentSuccessfully = SendLog();
			e.Cancel = IsCancelled;
		}

		protected override void OnCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
		{
			if (DoShowResultMessageBox)
			{
				Commands.LogWasSent.Execute(WasSentSuccessfully);
			}
		}

		private bool SendLog()
		{
			var wasSentSuccessfully = false;

			try
			{
				// Without upload, posting the registration alone counts as success.
				if (!DoUpload)
				{
					Register();

					return true;
				}

				// Pack must come before Register because it writes the packed log's hash into
				// Model.event_hash, which Register then serializes into the request.
				var path = Pack();
				var response = Register();

				// Wait blocks the worker until the upload ends, and the file is removed only after
				// the upload succeeds.
				UploadAsync(response.SessionId, Model.hw_id, path).Wait();

				File.Remove(path);
				wasSentSuccessfully = true;
			}
			catch (Exception e)
			{
				Logger.Log(e);
			}

			return wasSentSuccessfully;
		}

		private string Pack()
		{
			CheckCancel();

			var info = Logger.Pack(out var path);
			Model.event_hash = info.HashCode.ToString();

			return path;
		}

		private Web.Host.Registration.Response Register()
		{
			CheckCancel();

			Web.Host.Registration.Response response;
			using (var host = Web.Factory.Registration.Generate())
			{
				Register(() =>
				{
					// The lambda cancels the pending registration request on the host when it is
					// invoked.
					host.CancelAsync();

					return;
				});

				var request = Factory.String.Generate(Model);
				response = host.Post(request);
			}

			return response;
		}

		private async Task UploadAsync(string sessionId, string hardwareId, string path)
		{
			CheckCancel();

			try
			{
				await Web.Factory.Upload.Generate(sessionId, hardwareId)
					.PostAsync(path, Cancellation.Token);
			}
			catch (OperationCanceledException)
			{
				// Rethrown as CancelledByUser, which reaches SendLog's catch and is logged like
				// any other failure.
				throw new CancelledByUser();
			}
		}
	}
}
