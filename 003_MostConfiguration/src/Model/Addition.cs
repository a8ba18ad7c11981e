/*
 * Holds one addition: a set of modification names plus From and To strings. Clone gives the copy
 * its own name set.
 */
using System.Collections.Generic;

namespace Most.Configuration.Model
{
	public class Addition
	{
		public HashSet<string> ModificationNames;
		public string From;
		public string To;

        public object Clone()
        {
            return new Addition
            {
                From = From,
                To = To,
                ModificationNames = new HashSet<string>(ModificationNames)
            };
        }
    }
}
