/*
 * Checks that login initialization in an empty folder fetches the version document from
 * LocalServer and splits it: the first three parts become Version and the fourth becomes Build.
 */
using Xunit;

namespace Talritra.Tests
{
    public class GameCenterTests
    {
        [Fact]
        public void LoginWithoutGameCenterTakesVersionAndBuildFromCsis()
        {
            using var folder = new TempFolder();
            using var server = new LocalServer(context => LocalServer.Write(context, 200, "<cluster><version>0.12.5.7666</version></cluster>"));
            CSIS.Address = server.Url;
            // The login state is static, so it is reset here to force a fresh initialization.
            TalritraGameCenter.Login.IsInitialized = false;

            TalritraGameCenter.Login.Initialize(folder.Path);

            Assert.True(TalritraGameCenter.Login.IsInitialized);
            Assert.False(TalritraGameCenter.Login.ErrorsOccurred);
            Assert.Equal(new System.Version(0, 12, 5, 0), TalritraGameCenter.Login.Version);
            Assert.Equal(7666, TalritraGameCenter.Login.Build);
        }
    }
}
