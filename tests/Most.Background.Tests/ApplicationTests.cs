using System;
using System.IO;
using System.Net;
using System.Threading;
using Stubs;
using Xunit;

namespace Most.Background.Tests
{
    public class ApplicationTests
    {
        [Fact]
        public void Checker_finds_a_newer_setup_and_Downloader_fetches_it_into_Upgrade()
        {
            using (var server = new ConfigurationServer())
            {
                var application = Steps.Start(server);
                // This test assembly (1.0.0.0) stands for the running application. Initialize,
                // which sets Executable, also builds WPF window models, so only Executable is set.
                // The path is absolute and Talritra.Factory.Path.Normalize trims the leading '/', so
                // it is read from the root folder.
                var folder = Environment.CurrentDirectory;
                Environment.CurrentDirectory = "/";
                try
                {
                    typeof(Talritra.Application.CurrentApplication).GetProperty(nameof(Talritra.Application.CurrentApplication.Executable))
                        .SetValue(application, Talritra.Factory.Executable.Generate(typeof(ApplicationTests).Assembly));
                }
                finally
                {
                    Environment.CurrentDirectory = folder;
                }

                // Application.Checker.Check
                using (var host = new WebClient())
                {
                    Web.Host.Load(host);
                }
                Configuration.Storage.Raw.Storage.Upgrade.Clear();

                Assert.True(application.Available);
                Assert.True(application.Upgrade.IsRequired);

                // Application.Downloader.Download
                Configuration.Storage.Raw.Storage.Upgrade.Clear();
                Steps.Execute(Engine.Factory.Model.Upgrade.Transactions.Generate(application.Upgrade, CancellationToken.None), false);

                Assert.Equal("setup", File.ReadAllText(Path.Combine(server.Data, ".Upgrade", "Most.Setup.exe")));
            }
        }
    }
}
