/*
 * Tests core helpers: version parsing and comparison, a resumable download against LocalServer,
 * finding connection failures in exception chains, hashing, common path-part splitting, and
 * reading the test assembly's own version. Version here is the project's type; System.Version is
 * always written out in full.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace Talritra.Tests
{
    public class CoreTests
    {
        [Fact]
        public void VersionsAreNormalizedAndCsisVersionsKeepThreeParts()
        {
            // Parts separated by a comma and a space come back joined by dots.
            Assert.Equal("0.9.23.7666", Version.Normalize("0, 9, 23, 7666"));
            // Three parts become a four-part System.Version whose fourth part is 0.
            Assert.Equal(new System.Version(12, 5, 3, 0), Version.CSIS.Generate("12.5.3"));
            // With four parts, only the first three are kept and the fourth becomes 0.
            Assert.Equal(new System.Version(0, 12, 5, 0), Version.CSIS.Generate("0.12.5.7666"));
            // Two parts are not enough and yield Version.Zero.
            Assert.Equal(Version.Zero, Version.CSIS.Generate("12.5"));
            // Parts compare as numbers: 10 > 9 in the third part.
            Assert.True(Version.Compare("0.12.10.0", "0.12.9.0") > 0);
        }

        [Fact]
        public async Task DownloadResumesOnlyOnPartialContent()
        {
            using var folder = new TempFolder();
            // Only a request for /ranges with Range bytes=2- gets a 206 carrying the tail; every
            // other request gets the whole body with 200.
            using var server = new LocalServer(context =>
            {
                if (context.Request.Url.AbsolutePath == "/ranges" && context.Request.Headers["Range"] == "bytes=2-")
                    LocalServer.Write(context, 206, "CDEF");
                else
                    LocalServer.Write(context, 200, "ABCDEF");
            });
            // The file already holds the first two bytes, so a resuming download asks for bytes=2-
            // and appends what comes back.
            string resumed = folder.Write("resumed.bin", "AB");
            string replaced = folder.Write("replaced.bin", "XY");

            await Factory.Http.DownloadAndSaveFileAsync(new Uri(server.Url + "ranges"), resumed, null, CancellationToken.None);
            // /full answers 200 whatever the Range header says, so the existing XY must be
            // overwritten, not appended to.
            await Factory.Http.DownloadAndSaveFileAsync(new Uri(server.Url + "full"), replaced, null, CancellationToken.None);

            // AB + CDEF gives ABCDEF in one file, and the full body replaces XY in the other.
            Assert.Equal("ABCDEF", File.ReadAllText(resumed));
            Assert.Equal("ABCDEF", File.ReadAllText(replaced));
        }

        [Fact]
        public void ConnectionFailuresAreFoundAnywhereInTheChain()
        {
            var refused = new SocketException((int)SocketError.ConnectionRefused);

            // The refused socket error sits two levels down, as the inner exception of a
            // WebException inside an InvalidOperationException, and is still found.
            Assert.True(TalritraException.Reason.Web.IsConnectionException(new InvalidOperationException("outer", new WebException("x", refused, WebExceptionStatus.ProtocolError, null))));
            // A protocol error with no socket exception inside it does not count as a connection
            // failure.
            Assert.False(TalritraException.Reason.Web.IsConnectionException(new WebException("x", WebExceptionStatus.ProtocolError)));
            // A refused connection maps to the internet-connection message key instead of the
            // given default.
            Assert.Equal("Talritra.Error.InternetConnection.Message", TalritraException.Reason.Message(refused, "Default"));
        }

        [Fact]
        public void HashesAndCommonPathPartsFollowTheirRules()
        {
            using var folder = new TempFolder();
            string file = folder.Write("abc.txt", "abc");

            Assert.Equal("A9993E364706816ABA3E25717850C26C9CD0D89D", Factory.HashCode.Generate(Factory.HashCode.File.Generate(file)));
            // Exception hashes ignore message text: the same exception and inner exception types
            // give the same hash.
            Assert.Equal(Factory.HashCode.Generate(new InvalidOperationException("a", new IOException())),
                         Factory.HashCode.Generate(new InvalidOperationException("b", new IOException())));

            // Edge slashes are dropped and the shared prefix is cut by characters, not whole
            // segments: game/res_mods and game/res share game/res, which leaves _mods/a.xml and
            // b.xml.
            var parts = Factory.Path.CommonPart.Select("/game/res_mods/a.xml/", "game/res/b.xml");
            Assert.Equal("game/res", parts.Common);
            Assert.Equal("_mods/a.xml", parts.First);
            Assert.Equal("b.xml", parts.Secondary);
        }

        [Fact]
        public void OwnExecutableVersionIsRead()
        {
            // Factory.Path.Normalize makes absolute Linux paths relative; from the root they resolve again.
            string directory = Environment.CurrentDirectory;
            try
            {
                // Running from the root lets the relative path produced by Normalize resolve to
                // the real file again.
                Environment.CurrentDirectory = "/";
                Model.Executable executable = Factory.Executable.Generate(typeof(CoreTests).Assembly);

                Assert.Equal("0.12.5.7666", executable.Version);
                Assert.Equal("Talritra.Tests.dll", executable.FileName);
            }
            finally
            {
                Environment.CurrentDirectory = directory;
            }
        }
    }
}
