/*
 * Checks that Host, after Initialize with a root URL and a preferred version, loads the root
 * document from a local server and takes the configuration whose Version matches the preferred
 * one. That configuration sets the cache URL, the configurations URL beneath it, and the
 * availability and upgrade fields of the application singleton the test registers and reads back.
 */
using System;
using System.IO;
using System.Net;
using Microsoft.Extensions.DependencyInjection;
using Most.Web;
using Talritra;
using Talritra.Application;
using Talritra.Application.Model;
using Talritra.Tests;
using Xunit;

namespace Most.Modification.Tests
{
    /// <summary>
    /// The root document served on 127.0.0.1 picks the cache host and the setup.
    /// </summary>
    public class HostTests
    {
        [Fact]
        public void LoadAppliesThePreferredConfigurationOfTheRootDocument()
        {
            var application = new CurrentApplication { Upgrade = new Upgrade() };
            // Registering this instance lets the test observe what Host.Load writes into the
            // application.
            ServiceLocator.ConfigureServices(services => services.AddSingleton(application));
            Most.Configuration.Storage.Raw.Storage.Path = "data";
            using var server = new LocalServer(context => LocalServer.Write(context, 200,
                "<Most><Configurations>" +
                "<Configuration Version=\"1.0\"><Setup Version=\"0.0.0.1\" Url=\"http://127.0.0.1:1/one.exe\" Size=\"1\"/><Cache Url=\"http://127.0.0.1:1/one\"/></Configuration>" +
                "<Configuration Available=\"false\" Version=\"2.0\"><Setup Url=\"http://127.0.0.1:1/two.exe\" Size=\"2\"/><Cache Url=\"http://127.0.0.1:1/two\"/></Configuration>" +
                "</Configurations></Most>"));

            // The preferred version 2.0 selects the second configuration even though it is marked
            // Available=false; that flag is copied into the application.
            Host.Initialize(null, server.Url + "root.xml", "2.0");
            using (var client = new WebClient()) Host.Load(client);

            Assert.Equal("http://127.0.0.1:1/two", Host.Cache.Url);
            Assert.Equal("http://127.0.0.1:1/two/.Configurations", Configurations.Url);
            Assert.False(application.Available);
            // The upgrade path joins the storage path, .Upgrade and the setup file name: data +
            // .Upgrade + two.exe.
            Assert.Equal(("2.0", "http://127.0.0.1:1/two.exe", 2L, "data/.Upgrade/two.exe"),
                (application.Upgrade.Version, application.Upgrade.Url, application.Upgrade.Size, application.Upgrade.Path));
        }
    }
}
