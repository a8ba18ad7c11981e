/*
 * Pairs an expected byte count with the actual byte count for a listed file.
 */
namespace Most.UI.Model.Modifications
{
    public class FileSize
    {
        public FileSize(long expected,long actual)
        {
            Expected = expected;
            Actual = actual;
        }
        public long Expected { get; protected set; }
        public long Actual { get; protected set; }
    }
}
