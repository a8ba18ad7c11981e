using Most.Helpers;
using Most.Web;
using Xunit;

namespace Most.Tests
{
    /// <summary>
    /// The command line and the configuration URL as App.InitializeApplication hands them to
    /// Host.Initialize.
    /// </summary>
    public class CommandLineTests
    {
        [Fact]
        public void Arguments_give_the_host_the_root_with_the_preferred_version_or_a_cache_url()
        {
            // Root mode: only /VERSION: is given (in any case); the local URL stands in for the network one.
            ArgsParserHelper.Parse(new[] { "/version:2.0" }, out string cacheUrl, out string preferredVersion);
            Host.Initialize(cacheUrl, ConfigurationHelper.GetConfiguration(ConfigurationType.Local), preferredVersion);

            Assert.Null(cacheUrl);
            Assert.Equal("2.0", Host.Root.PreferredVersion);
            Assert.Equal("http://127.0.0.1/configuration/root.xml", Host.Root.Url);

            // Cache mode: any other argument but /TRACE is the cache URL, the last one wins, and the root
            // keeps what it had.
            ArgsParserHelper.Parse(new[] { "http://127.0.0.1:1/old", "/VERSION:3.0", "http://127.0.0.1:1/cache", "/trace" }, out cacheUrl, out preferredVersion);
            Host.Initialize(cacheUrl, ConfigurationHelper.GetConfiguration(ConfigurationType.Test), preferredVersion);

            Assert.Equal("3.0", preferredVersion);
            Assert.Equal("http://127.0.0.1:1/cache", Host.Cache.Url);
            Assert.Equal("2.0", Host.Root.PreferredVersion);
            Assert.Equal("http://127.0.0.1/configuration/root.xml", Host.Root.Url);
        }
    }
}
