/*
 * Holds process-wide server address state: either a cache address given directly, or a root
 * address whose XML descriptor picks a configuration. That configuration supplies the cache
 * address, the availability flag and the upgrade setup. Initialize sets one of the two addresses,
 * then Load downloads and applies the root descriptor only when no cache address is set. Every
 * Combine call builds URLs under Cache.Url, and changing the cache address or the setup logs the
 * resolved host, mirror and address.
 */
using System.Linq;
using System.Net;
using System.Xml.Serialization;
using Talritra;
using Talritra.Application;
using Talritra.Application.Model;
using Most.Web.Model;

namespace Most.Web
{
    public static class Host
    {
        /// <summary>
        /// A non-empty cacheUrl takes precedence, so the root address and preferred version stay
        /// unchanged and Load later skips the root download.
        /// </summary>
        public static void Initialize(string cacheUrl, string rootUrl, string preferredVersion)
        {
            if (!string.IsNullOrEmpty(cacheUrl))
            {
                Cache.Url = cacheUrl;
            }
            else
            {
                Root.PreferredVersion = preferredVersion;
                Root.Url = rootUrl;
            }
        }

        public static void Load(WebClient host)
        {
            if (string.IsNullOrEmpty(Cache.Url)) Apply(Root.Load(host));
        }

        public static class Root
        {
            public static Model.Most Load(WebClient host)
            {
                Model.Most model = null;
                byte[] data = null;
                try
                {
                    Log();
                    data = host.DownloadData(Url);
                    using (var stream = new System.IO.MemoryStream(data))
                    {
                        model = (Model.Most)Serializer.Deserialize(stream);
                    }
                }
                catch (System.Exception exception)
                {
                    // data is null if the download itself threw; a deserialize failure logs the
                    // received bytes so a malformed descriptor can be inspected.
                    Logger.Log(data, host.Encoding);
                    throw new CannotDownloadFile(Url, exception);
                }

                return model;
            }


            public static void Log()
            {
                if (string.IsNullOrEmpty(PreferredVersion))
                {
                    Logger.Log($"Load '{Url}'");
                    return;
                }

                Logger.Log($"Load '{Url}' Preferred version: '{PreferredVersion}'");
            }

            #region properties

            public static string PreferredVersion { get; set; } = string.Empty;
            public static string Url { get; set; } = string.Empty;

            #endregion
        }

        public static class Cache
        {
            public static string Url
            {
                get => url;
                set
                {
                    // Assigning the same value again returns early, so the DNS lookups in Log run
                    // only when the address actually changes.
                    if (url == value)
                    {
                        return;
                    }

                    url = value;
                    Log("Cache", value);
                }
            }

            #region fields

            private static string url = string.Empty;

            #endregion
        }

        public static class Address
        {
            public static string ToString(IPAddress[] addresses)
            {
                // Only the first address is shown; null or empty input yields null.
                if (addresses == null || addresses.Length == 0) return null;
                return addresses[0].ToString();
            }
        }

        public static class Addresses
        {
            public static string ToString(IPAddress[] addresses)
            {
                if (addresses == null || addresses.Length == 0) return null;

                return $"[{Join(addresses)}]";
            }

            private static string Join(IPAddress[] addresses)
            {
                return string.Join("][", addresses.Select(address => address.ToString()));
            }
        }

        #region fields

        private static Talritra.Application.CurrentApplication _currentApp => ServiceLocator.GetService<Talritra.Application.CurrentApplication>();

        /// <summary>
        /// A single XmlSerializer for the Model.Most descriptor is created once and reused by every
        /// Root.Load call.
        /// </summary>
        public static XmlSerializer Serializer = new XmlSerializer(typeof(Model.Most));

        #endregion

        public static Upgrade Setup
        {
            get => _currentApp.Upgrade;
            set
            {
                // Both accessors go through the current application's Upgrade object; the setter
                // passes the value to that object's Apply instead of assigning a new object.
                _currentApp.Upgrade.Apply(value);
                Host.Log("Setup", value.Url);
            }
        }

        public static string Combine(string path1)
        {
            // Each Combine overload passes Cache.Url as the first segment to Talritra's path
            // combiner, so every result depends on the cache address at the time of the call.
            return Talritra.Factory.Path.Combine(Cache.Url, path1);
        }

        public static string Combine(string path1, string path2)
        {
            return Talritra.Factory.Path.Combine(Cache.Url, path1, path2);
        }

        public static string Combine(string path1, string path2, string path3)
        {
            return Talritra.Factory.Path.Combine(Cache.Url, path1, path2, path3);
        }

        public static string Combine(string path1, string path2, string path3, string path4)
        {
            return Talritra.Factory.Path.Combine(Cache.Url, path1, path2, path3, path4);
        }

        public static string Combine(string path1, string path2, string path3, string path4, string path5)
        {
            return Talritra.Factory.Path.Combine(Cache.Url, path1, path2, path3, path4, path5);
        }

        public static string Combine(string path1, string path2, string path3, string path4, string path5, string path6)
        {
            return Talritra.Factory.Path.Combine(Cache.Url, path1, path2, path3, path4, path5, path6);
        }

        public static string Combine(string path1, string path2, string path3, string path4, string path5, string path6, string path7)
        {
            return Talritra.Factory.Path.Combine(Cache.Url, path1, path2, path3, path4, path5, path6, path7);
        }

        public static void Apply(Model.Most model)
        {
            // Picks the configuration for the preferred version, or the first one, and copies its
            // cache address, availability and setup into shared state. The cache and setup setters
            // each resolve and log their URL.
            var configuration = Select(model, Root.PreferredVersion);
            Cache.Url = configuration.Cache.Url;
            _currentApp.Available = configuration.IsAvailable;
            Setup = Factory.Generate(configuration.Setup, configuration.Version);
        }

        public static Model.Most.Configuration Select(Model.Most model, string preferredVersion)
        {
            var configuration = model[preferredVersion];
            // The total is logged only when there is at least one configuration, e.g. "Version:
            // '2.0' (Total: 3)".
            var count = model?.Configurations?.Count ?? 0;
            if (count > 0)
            {
                Logger.Log($"Version: '{configuration?.Version}' (Total: {count})");
            }
            else
            {
                Logger.Log($"Version: '{configuration?.Version}'");
            }

            return configuration;
        }

        public static void Log(string title, string url)
        {
            IPHostEntry hostEntry;
            IPHostEntry mirrorEntry;
            // Resolution failures are logged and both entries set to null, so logging the URL does
            // not fail because of DNS.
            try
            {
                hostEntry = Factory.Resolve(url);
                mirrorEntry = Factory.Resolve(hostEntry);
            }
            catch (System.Exception exception)
            {
                Logger.Log(exception);
                mirrorEntry = null;
                hostEntry = null;
            }

            Logger.Log($"{title}: '{url}'");
            // The host name comes from the service point for the URL; the mirror is the DNS entry
            // for that name, shown with its first address.
            Logger.Log($"Host:'{hostEntry?.HostName}' Mirror:'{mirrorEntry?.HostName}' ({Address.ToString(mirrorEntry?.AddressList)})");
        }
    }
}
