/*
 * Builds a Client description for a game installation found in a given folder under the BASE
 * platform. Game.Load is the entry point and hands the path to Korabli.Load. That method
 * normalizes the path, reads preferences and the realm file, picks executables from the bin
 * subfolder, validates their version and loads extensions. The result is null when the realm read
 * from the folder is not valid, so callers must treat null as no usable client.
 */
using System.IO;
using System.Linq;
using Talritra.Factory;
using static Talritra.TalritraGameCenter;
using Talritra.Model;
using static Talritra.Registry.CurrentUser.Software.Microsoft.Windows.CurrentVersion.Uninstall;
using static Talritra.Storage.Game;
using Path = Talritra.Factory.Path;
using Executable = Talritra.Storage.Game.Executable;
using Executables = Talritra.Storage.Game.Executables;
using EngineConfig = Talritra.Storage.Game.EngineConfig;
using Extensions = Talritra.Storage.Game.Extensions;
using Preferences = Talritra.Storage.Game.Preferences;

namespace Talritra.Storage
{
    public static class BASEGameCenter
    {
        public static class Game
        {
            /// <summary>
            /// Defaults the platform to BASE; use the two-argument overload to tag the client with
            /// another platform value.
            /// </summary>
            public static Client Load(string path)
                => Load(PlatformType.BASE, path);

            public static Client Load(PlatformType platform, string path)
                => Korabli.Load(platform, path);
        }

        static class Tanki
        {

            public static Client Load(PlatformType platform, string path)
            {
                path = Path.Normalize(path);
                Logger.Log($"[{platform}][Detect]{path}");

                var runner = Storage.Game.Executable.Load(path + "/win64");

                var realm = Login
                    .Version;

                var executables = Storage.Game.Executables.ExpectedOrMaximumVersion(
                    path,
                    realm,
                    platform
                );

                Factory.Version.Validate(executables.VersionInfo);

                var engine =
                    EngineConfig.Load(executables.Path);

                var extentions =
                    Storage.Game.Extensions.Load(executables.Path);

                if (!CSIS.Realm.IsValid(engine?.Realm))
                {
                    return null;
                }

                var realmStr = Login.Realm(engine?.Realm);

                return new Client
                {
                    Abbreviation = $"\"Мир Кораблей\"",
                    Platform = platform,
                    Path = path,
                    Realm = realmStr,
                    Version = executables?.Version,
                    Executables = executables,
                    Runner = runner,
                    Extensions = extentions,
                };
            }
        }

        static class Korabli
        {
            /// <summary>
            /// Text file in the game root whose first line names the realm; when the file is
            /// absent, "RU" is used instead.
            /// </summary>
            private const string currentRealmFileName = "currentrealm.txt";

            public static Client Load(PlatformType platform, string path)
            {
                path = Path.Normalize(path);
                Logger.Log("[BASE][Detect]" + path);

                // Its Realm, when not null, overrides the folder realm in the returned client but
                // not in the validity check below.
                var preference = Preferences.Load(path);
                var runner = Storage.Game.Executable.Load(path);

                var realmPath = Path.Combine(path, currentRealmFileName);
                // Only the first line is read; an existing but empty file makes First throw
                // InvalidOperationException, while a missing file falls back to "RU".
                var realmDataInGameFolder = File.Exists(realmPath) ? System.IO.File.ReadLines(realmPath).First() : "RU";

                Logger.Log("[BASE][Realm]" + realmDataInGameFolder);
                // This derived value, not the raw realm string, steers which executables are
                // chosen below.
                var realm = Factory.CSIS.Version.Generate(CSIS.Load(realmDataInGameFolder));

                var executables = Storage.Game.Executables.ExpectedOrMaximumVersion(
                    Path.Combine(path, "bin"),
                    realm,
                    platform
                );

                // Runs on the selected executables before the realm check, so version validation
                // happens even for folders that end up returning null.
                Factory.Version.Validate(executables.VersionInfo);

                var extentions =
                    Storage.Game.Extensions.Load(executables.Path);

                // Checks the folder realm only; example: currentrealm.txt says "A" and preferences
                // say "B", so "A" is validated and "B" becomes Client.Realm.
                if (!CSIS.Realm.IsValid(realmDataInGameFolder))
                {
                    return null;
                }

                return new Client
                {
                    Abbreviation = $"\"Мир Кораблей\"",
                    Platform = platform,
                    Path = path,
                    Realm = preference?.Realm == null ? realmDataInGameFolder : preference.Realm,
                    Version = executables?.Version,
                    Executables = executables,
                    Runner = runner,
                    Extensions = extentions
                };
            }
        }
    }
}
