/*
 * Immutable pair of a count and a combined hash code, used to summarize logged exceptions.
 */
namespace Talritra.Logging
{
    public struct Metrics
    {
        public readonly int Count;
        public readonly int HashCode;

        public Metrics(int count, int hashCode)
        {
            Count = count;
            HashCode = hashCode;
        }
    }
}
