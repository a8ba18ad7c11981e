/*
 * Builds a Client description for a game installation under the VKPlay platform and finds its
 * install folder. GetPaths asks VkPlayGameCenterGame for the path registered under a fixed id and
 * returns it as a zero- or one-element array. Load follows the same steps as the BASE loader:
 * normalize, read preferences and currentrealm.txt, pick executables from the bin subfolder,
 * validate them and load extensions. It returns null when the folder realm is not valid.
 */
using System;
using System.IO;
using System.Linq;
using Talritra.Factory;
using static Talritra.TalritraGameCenter;
using Talritra.Model;
using static Talritra.Registry.CurrentUser.Software.Microsoft.Windows.CurrentVersion.Uninstall;
using static Talritra.Storage.Game;
using Path = Talritra.Factory.Path;
using Version = Talritra.Factory.Version;
using Executable = Talritra.Storage.Game.Executable;
using Executables = Talritra.Storage.Game.Executables;
using EngineConfig = Talritra.Storage.Game.EngineConfig;
using Extensions = Talritra.Storage.Game.Extensions;
using Preferences = Talritra.Storage.Game.Preferences;

namespace Talritra.Storage
{
    public static class VkPlayGameCenter
    {
        public static class Game
        {
            /// <summary>
            /// Defaults to the VKPlay platform value.
            /// </summary>
            public static Client Load(string path)
                => Load(PlatformType.VKPlay, path);

            public static Client Load(PlatformType platform, string path)
                => Korabli.Load(platform, path);

            public static string[] GetPaths()
                => Korabli.GetPaths();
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
            private const string currentRealmFileName = "currentrealm.txt";

            /// <summary>
            /// Key passed to GamePathById to find the install folder.
            /// </summary>
            const string Id = "0.2027977";

            public static string[] GetPaths()
            {
                // A null or empty path yields an empty array rather than null, so callers can loop
                // over the result without checks; example: "D:/Games/X" gives a one-element array.
                return VkPlayGameCenterGame.GamePathById(Id) is { } aResult && !string.IsNullOrEmpty(aResult) ? new[] { aResult } : Array.Empty<string>();
            }

            public static Client Load(PlatformType platform, string path)
            {
                path = Path.Normalize(path);
                Logger.Log("[VKPlay][Detect]" + path);

                // Its Realm, when not null, replaces the folder realm in the returned client only.
                var preference = Preferences.Load(path);
                var runner = Storage.Game.Executable.Load(path);

                var realmPath = Path.Combine(path, currentRealmFileName);
                // A missing file defaults to "RU"; an empty file makes First throw
                // InvalidOperationException, which this method does not catch.
                var realmDataInGameFolder = File.Exists(realmPath) ? System.IO.File.ReadLines(realmPath).First() : "RU";

                Logger.Log("[VKPlay][Realm]" + realmDataInGameFolder);
                // Derived realm value that guides executable selection below; the raw string is
                // kept for validation and for the client.
                var realm = Factory.CSIS.Version.Generate(CSIS.Load(realmDataInGameFolder));

                var executables = Storage.Game.Executables.ExpectedOrMaximumVersion(
                    Path.Combine(path, "bin"),
                    realm,
                    platform
                );

                // Validation runs before the realm check, so an invalid realm still costs a
                // version check and an extensions load.
                Factory.Version.Validate(executables.VersionInfo);

                var extentions =
                    Storage.Game.Extensions.Load(executables.Path);

                // Example: an invalid folder realm "A" returns null even if preferences name a
                // valid "B", since only the folder value is checked.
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
