/*
 * Checks that a three-byte Copy over a longer destination file leaves the destination holding only
 * the source text, with no tail of the old content left behind.
 */
using System.IO;
using System.Threading.Tasks;
using Xunit;

namespace Most.Engine.Tests
{
    public sealed class TransactionsTests : System.IDisposable
    {
        private readonly Workspace workspace = new Workspace();

        public void Dispose() => workspace.Dispose();

        [Fact]
        public async Task Copy_OverALongerFile_LeavesOnlyTheSource()
        {
            var from = workspace.Write("cache/a.xml", "new");
            var to = workspace.Write("res_mods/a.xml", "old and longer");

            await new Engine.Model.Copy { From = from, Path = to, Size = 3 }.Execute();

            Assert.Equal("new", File.ReadAllText(to));
        }
    }
}
