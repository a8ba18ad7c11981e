/*
 * Maps sets of modification names to additions and keeps CompleteSet beside them; Clone copies
 * every level.
 */
using System.Collections.Generic;

namespace Most.Configuration.Model
{
	public class Additions : Dictionary<HashSet<string>, Addition>
	{
		// Полный набор модов в комплите
		public HashSet<string> CompleteSet;

        public object Clone()
        {
            var copy = new Additions
            {
                CompleteSet = new HashSet<string> (CompleteSet)
            };

            foreach(var copyFrom in this)
            {
                // HashSet does not override Equals, so keys match by reference; the copy's keys
                // are new objects and only they find its entries.
                copy.Add(new HashSet<string>(copyFrom.Key), (Addition)copyFrom.Value.Clone());
            }

            return copy;
        }
    }
}
