/*
 * Runs the Sender's private SendLog against an in-process ReportServer and then inspects what the
 * server recorded: the registration JSON, the upload form fields and the sessions. The constructor
 * redirects the web host and the log stream, and writes one exception so there is a log to pack.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Threading;
using Microsoft.Extensions.DependencyInjection;
using Stubs;
using Talritra.Application;
using Talritra.Application.Background;
using Xunit;

namespace Talritra.CAT.Tests
{
	/// <summary>
	/// Runs the Sender's send (pack the log, register, upload) against the 127.0.0.1 stand-in. The
	/// Worker base subscribes a WPF exit handler in its constructor, so the Sender is created without
	/// it and given the run state Run would set.
	/// </summary>
	public class SenderTests : IDisposable
	{
		/// <summary>
		/// xUnit creates a new class instance for each test, so each test gets its own temporary
		/// folder for the log and the zip.
		/// </summary>
		private readonly string folder = Directory.CreateTempSubdirectory("cat").FullName;
		private readonly ReportServer server = new ReportServer();

		public SenderTests()
		{
			// The host URL is static: every web call made during the test goes to this server.
			Web.Host.Url = server.Url;
			Talritra.Logging.Stream.Path = Path.Combine(folder, "most.log");
			// Writes an exception entry, so there is a log file to pack; the event hash in the
			// registration is later compared with Logger.Exceptions.HashCode.
			Logger.Log("report", new InvalidOperationException("broken"));
		}

		public void Dispose()
		{
			// The server is stopped before the folder is deleted.
			server.Dispose();
			Directory.Delete(folder, true);
		}

		private static bool Send(Model.Registration model, bool upload = true)
		{
			// GetUninitializedObject skips every constructor, including the Worker one, and leaves
			// all fields at their defaults, so whatever SendLog reads must be set by hand below.
			var sender = (Sender)RuntimeHelpers.GetUninitializedObject(typeof(Sender));
			sender.DoUpload = upload;
			// The cancellation field is declared on Worker, and GetField on Sender does not return
			// a base class's private fields, so it is looked up on Worker.
			typeof(Worker).GetField("cancellation", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(sender, new CancellationTokenSource());
			typeof(Sender).GetField("Model", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(sender, model);

			// Invoke wraps any exception thrown by SendLog in a TargetInvocationException.
			return (bool)typeof(Sender).GetMethod("SendLog", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(sender, null);
		}

		/// <summary>
		/// Builds an Error registration with subtype App.Check and a new upper-case GUID on each
		/// call.
		/// </summary>
		private static Model.Registration Error()
			=> Factory.Registration.Generate(Factory.Most.Name, "1.2.3", Guid.NewGuid().ToString().ToUpper(),
				Factory.Event.Error.Generate("App.Check", 0), Factory.Meta.Generate<Model.Meta>("most.exe", "App.Check"));

		[Fact]
		public void SendError_RegistersAndUploadsTheZippedLog()
		{
			Assert.True(Send(Error()));

			var registration = Assert.Single(server.Registrations);
			Assert.Contains("\"event_type\":\"Error\"", registration);
			Assert.Contains("\"event_subtype\":\"App.Check\"", registration);
			Assert.Contains($"\"event_hash\":\"{Logger.Exceptions.HashCode}\"", registration);

			// Upload maps each form field name to its raw bytes.
			var zip = server.Upload[Web.Host.ArtifactsFile];
			Assert.Equal(Assert.Single(server.Sessions), System.Text.Encoding.UTF8.GetString(server.Upload[Web.Host.SessionId]));
			// The file-hash field must be the lower-case hex SHA-1 of the exact zip bytes that
			// were uploaded.
			Assert.Equal(Convert.ToHexString(SHA1.HashData(zip)).ToLower(), System.Text.Encoding.UTF8.GetString(server.Upload[Web.Host.FileHash]));
			using (var archive = new ZipArchive(new MemoryStream(zip)))
				Assert.Equal("most.log", Assert.Single(archive.Entries).Name);

			// The archive is removed once the upload went through.
			Assert.False(File.Exists(Path.Combine(folder, "most.zip")));
		}

		[Fact]
		public void SendError_RefusedUpload_IsAFailureAndKeepsTheArchive()
		{
			// The server refuses the upload with 403 Forbidden.
			server.UploadStatus = 403;

			Assert.False(Send(Error()));
			// The hash field arrived, so the upload was attempted; after the refusal the zip stays
			// on disk.
			Assert.True(server.Upload.ContainsKey(Web.Host.FileHash));
			Assert.True(File.Exists(Path.Combine(folder, "most.zip")));
		}

		[Fact]
		public void ModsWasInstalled_RegistersTheModNamesWithoutUpload()
		{
			// Initialize also builds WPF window models, so only Executable is set.
			var application = new CurrentApplication();
			// The property is set through reflection, so it does not need a public setter.
			typeof(CurrentApplication).GetProperty(nameof(CurrentApplication.Executable))
				.SetValue(application, new Talritra.Model.Executable {Path = "most", Version = "1.2.3"});
			// Code that resolves CurrentApplication through ServiceLocator gets this instance.
			ServiceLocator.ConfigureServices(services => services.AddSingleton(application));

			var client = new Talritra.Model.Client {Path = "game"};
			// Passing upload as false turns DoUpload off, so only the registration should be sent.
			Assert.True(Send(Factory.Action.ModsWasInstalled.Generate(client, new[] {"mod-a", "mod-b"}), false));

			var registration = Assert.Single(server.Registrations);
			Assert.Contains("\"event_type\":\"Action\"", registration);
			Assert.Contains("\"event_subtype\":\"ModsWasInstalled\"", registration);
			Assert.Contains("\"mods\":[\"mod-a\",\"mod-b\"]", registration);
			Assert.Contains("\"path\":\"game\"", registration);
			Assert.Empty(server.Upload);
		}
	}
}
