/*
 * Builds a Client description for a game folder under the TalritraGameCenter platform or another
 * given platform. Game.Load passes the path to Korabli.Load, which first hands the folder to
 * Login, then uses Login's version and build to pick executables from the bin subfolder, validates
 * them and loads the engine config and extensions. For the TalritraGameCenter platform the folder
 * must also hold lgc_api2.dll and a valid engine realm; success sets Login.IsInitialized, and
 * failure returns null.
 */
using System.IO;
using Talritra.Factory;
using static Talritra.TalritraGameCenter;
using Talritra.Model;
using static Talritra.Storage.Game;
using Path = Talritra.Factory.Path;
using Executable = Talritra.Storage.Game.Executable;
using Executables = Talritra.Storage.Game.Executables;
using EngineConfig = Talritra.Storage.Game.EngineConfig;
using Extensions = Talritra.Storage.Game.Extensions;

namespace Talritra.Storage
{
    public static class TalritraGameCenter
    {
        public static class Game
        {
            /// <summary>
            /// Defaults to TalritraGameCenter, so the dll and realm checks in Korabli.Load apply.
            /// </summary>
            public static Client Load(string path)
                => Load(PlatformType.TalritraGameCenter, path);

            public static Client Load(PlatformType platform, string path)
                => Korabli.Load(platform, path);
        }

        static class Tanki
        {
            public static Client Load(PlatformType platform, string path)
            {
                path = Path.Normalize(path);
                Logger.Log($"[{platform}][Detect]{path}");

                var runner = Storage.Game.Executable.Load(path);

                var realm = Login.Version;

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

                if (platform == PlatformType.TalritraGameCenter)
                {
                    var lgcApi = File.Exists(Path.Combine(path +"/win64", "lgc_api2.dll"));

                    if (CSIS.Realm.IsValid(engine?.Realm) & lgcApi)
                    {
                        Login.IsInitialized = true;
                    }
                    else
                    {
                        return null;
                    }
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
            public static Client Load(PlatformType platform, string path)
            {
                path = Path.Normalize(path);
                Logger.Log($"[{platform}][Detect]{path}");

                // Hands the folder to Login before its Version and Build are read below; keep this
                // order when moving lines.
                Login.Initialize(path);

                var runner = Storage.Game.Executable.Load(path);

                var realm = Login.Version;
                var build = Login.Build;

                // Unlike the BASE and VKPlay loaders, this one passes the build from Login as a
                // fourth argument when choosing executables.
                var executables = Storage.Game.Executables.ExpectedOrMaximumVersion(
                    Path.Combine(path, "bin"),
                    realm,
                    platform,
                    build
                );

                Factory.Version.Validate(executables.VersionInfo);

                // May be null; engine?.Realm then passes null to both the validity check and
                // Login.Realm.
                var engine =
                    EngineConfig.Load(executables.Path);

                var extentions =
                    Storage.Game.Extensions.Load(executables.Path);

                if (platform == PlatformType.TalritraGameCenter)
                {
                    // Looked for in the game root itself, not in a subfolder.
                    bool lgcApi = File.Exists(Path.Combine(path, "lgc_api2.dll"));

                    // Both conditions are required: with a valid realm but no lgc_api2.dll, the
                    // method returns null and Login.IsInitialized is left as it was.
                    if (CSIS.Realm.IsValid(engine?.Realm) & lgcApi)
                    {
                        // Only set on success here; for other platforms this method never touches
                        // the flag.
                        Login.IsInitialized = true;
                    }
                    else
                    {
                        return null;
                    }
                }

                // Reached for every platform; non-TalritraGameCenter platforms skip the realm
                // validation above.
                var realmStr = Login.Realm(engine?.Realm);

                // Client.Realm comes from Login.Realm on the engine realm, not from a realm file
                // as in the BASE and VKPlay loaders.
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
    }
}
