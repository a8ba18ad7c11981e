/*
 * Drives the route tracer's private Trace step against the local server. It reads the CDN
 * information page, the headers of two files on the cache host and the route to that host, and
 * writes all of it into a TraceRoute.Model. The tracer is created without its constructor, and
 * reflection sets only its Route field.
 */
using System.Net;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Linq;
using Stubs;
using Xunit;

using States = Most.Background.TraceRoute.Model.States;

namespace Most.Background.Tests
{
    public class TraceRouteTests
    {
        [Fact]
        public void Trace_reads_the_CDN_information_the_file_headers_and_the_route_to_the_cache_host()
        {
            using (var server = new ConfigurationServer())
            {
                Steps.Start(server);
                Web.CDN.Information.Url = server.Url + "info";
                // The page has three lines, one of them blank, and the assertion below expects two
                // entries, so blank lines are dropped.
                server.Write("server/info", "edge: local\n\nclient: 127.0.0.1\n");
                var route = new TraceRoute.Model();

                // Tracer.OnWork runs the private Trace(); the worker itself cannot be built here.
                var tracer = RuntimeHelpers.GetUninitializedObject(typeof(TraceRoute.Tracer));
                typeof(TraceRoute.Tracer).GetField("Route", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(tracer, route);
                var state = (States)typeof(TraceRoute.Tracer).GetMethod("Trace", BindingFlags.Instance | BindingFlags.NonPublic, null, System.Type.EmptyTypes, null).Invoke(tracer, null);

                Assert.Null(route.Error);
                Assert.Equal(States.Traced, state);
                Assert.Equal(new[] { "edge: local", "client: 127.0.0.1" }, route.Information);
                Assert.Equal(server.Url + "cache", route.Url);
                Assert.Equal(new[] { server.Url + "cache/.Configurations", server.Url + "setup/Most.Setup.exe" }, route.Files.Keys);
                Assert.Equal("127.0.0.1", route.Host.HostName);
                // The cache host is this machine, so the last hop of the route is the loopback
                // address.
                Assert.Equal(IPAddress.Loopback, route.Route.Last());
            }
        }
    }
}
