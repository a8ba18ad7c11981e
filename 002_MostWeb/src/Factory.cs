/*
 * Small builders used by Host and WGET: turning a setup entry into an Upgrade record, resolving
 * host names for logging, and listing the default URLs whose headers WGET checks.
 */
using System;
using System.Net;
using Talritra;
using Talritra.Application;
using Talritra.Application.Model;
using Most.Web.Model;
using Path = System.IO.Path;

namespace Most.Web
{
    public static class Factory
    {
        private static CurrentApplication _currentApp => ServiceLocator.GetService<CurrentApplication>();

        public static Upgrade Generate(Model.Most.Setup setup, string defaultVersion)
        {
            // A missing version falls back to defaultVersion, and the local path keeps the URL's
            // last segment, e.g. '.../dir/setup.exe' is stored as 'setup.exe' under the upgrade
            // storage folder.
            return new Upgrade
            {
                Version = string.IsNullOrEmpty(setup.Version) ? defaultVersion : setup.Version,
                Url = setup.Url,
                Size = setup.Size,
                Path = Configuration.Storage.Raw.Storage.Upgrade.Combine(Path.GetFileName(setup.Url))
            };
        }

        public static IPHostEntry Resolve(string url)
        {
            var service = ServicePointManager.FindServicePoint(new Uri(url));
            return new IPHostEntry { HostName = service.Address.Host };
        }

        public static IPHostEntry Resolve(IPHostEntry host)
        {
            var name = host?.HostName;
            // A null entry or an empty host name yields null and no DNS lookup is made.
            if (!string.IsNullOrEmpty(name)) { return Dns.GetHostEntry(name); }

            return null;
        }

        public static class WGET
        {
            public static class Default
            {
                public static string[] Generate()
                {
                    return new[]
                    {
                        Configurations.Url,
                        _currentApp.Upgrade.Url

                    };
                }
            }
        }
    }
}
