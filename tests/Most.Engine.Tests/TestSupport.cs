using System;
using System.IO;
using System.Threading;
using Talritra.Tests;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Most.Engine.Tests
{
    /// <summary>
    /// Where the machine would name launcher installs (game center data, Steam folder) the tests
    /// name a folder that does not exist, so detection never reads this machine's own.
    /// </summary>
    internal static class LauncherSources
    {
        public const string None = "engine-tests/none";

        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Reset()
        {
            Talritra.Storage.ProgramData.Path = None;
            Talritra.Steam.Path = None;
        }
    }

    /// <summary>
    /// A scratch folder relative to the working directory: Talritra.Factory.Path.Normalize trims a
    /// leading '/', so the engine works with relative paths.
    /// </summary>
    internal sealed class Workspace : IDisposable
    {
        public Workspace()
        {
            Root = Path.GetRelativePath(Environment.CurrentDirectory,
                Path.Combine(Environment.CurrentDirectory, "engine-tests", Guid.NewGuid().ToString("N")));
            Directory.CreateDirectory(Root);
        }

        public string Root { get; }

        public string Combine(params string[] parts) => Path.Combine(Root, Path.Combine(parts)).Replace('\\', '/');

        public string Write(string relativePath, string text)
        {
            var path = Combine(relativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return path;
        }

        public void Dispose()
        {
            try { Directory.Delete(Root, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
        }
    }

    /// <summary>
    /// Lays out a game client folder: Korabli.exe, bin/7777/bin64/Korabli64.exe (the managed
    /// stand-in from stubs/GameClient, version 0.13.0.0), bin/7777/res/engine_config.xml (realm RU),
    /// res_mods and mods. The game center's API file is added for launcher installs.
    /// </summary>
    internal static class GameClientFolder
    {
        public const string Version = "0.13.0.0";
        public const string Build = "7777";

        public static string Create(Workspace workspace, string name, bool gameCenter = false)
        {
            var executable = Path.Combine(AppContext.BaseDirectory, "game-client", "Korabli64.exe");
            var client = workspace.Combine(name);
            var bin = Path.Combine(client, "bin", Build);
            Directory.CreateDirectory(Path.Combine(bin, "bin64"));
            File.Copy(executable, Path.Combine(client, "Korabli.exe"));
            File.Copy(executable, Path.Combine(bin, "bin64", "Korabli64.exe"));
            workspace.Write(Path.Combine(name, "bin", Build, "res", "engine_config.xml"),
                "<engine_config.xml><customization><currentRealm>RU</currentRealm></customization></engine_config.xml>");
            Directory.CreateDirectory(Path.Combine(bin, "res_mods"));
            Directory.CreateDirectory(Path.Combine(bin, "mods"));
            if (gameCenter)
                File.WriteAllText(Path.Combine(client, "lgc_api2.dll"), string.Empty);
            return client;
        }

        public static string Versioned(string client) => client + "/bin/" + Build;

        /// <summary>
        /// The engine client as Factory.Model.Client.Add builds it (Talritra.Game.Add, then
        /// Engine.Model.Client), without the modification sets: their setters and Add's
        /// Application.Current.Dispatcher need WPF, which does not load here.
        /// </summary>
        public static Engine.Model.Client Detect(string client)
            => new Engine.Model.Client(Talritra.Game.Add(Talritra.Factory.Path.Normalize(client)));
    }

    /// <summary>
    /// CSIS version stand-in on 127.0.0.1: answers every request with the cluster document the
    /// client detection reads. Started once for the test run; Talritra.CSIS.Address points at it.
    /// </summary>
    internal static class CsisStandIn
    {
        private static readonly object Lock = new object();
        private static LocalServer server;

        public static int Requests;

        public static void Start()
        {
            lock (Lock)
            {
                if (server != null)
                    return;

                server = new LocalServer(context =>
                {
                    Interlocked.Increment(ref Requests);
                    context.Response.ContentType = "text/xml";
                    LocalServer.Write(context, 200, $"<cluster><version>{GameClientFolder.Version}</version></cluster>");
                });
                Talritra.CSIS.Address = server.Url + "csis/";
            }
        }
    }
}
