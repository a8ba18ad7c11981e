/*
 * Converts between the serialized form of an addition, where modification names are one
 * semicolon-separated string, and the model form, where they are held as a set. From and To are
 * copied through unchanged in both directions.
 */
using System.Collections.Generic;
using Raw = Most.Configuration.Model.Raw;

namespace Most.Configuration.Factory
{
    public static class Addition
    {
        public static Model.Addition Generate(Raw.Addition rawAddition)
        {
            return 
                new Model.Addition()
                {
                    ModificationNames = Generate(rawAddition.Modifications),
                    From = rawAddition.From,
                    To = rawAddition.To
                };
        }

        public static Raw.Addition Generate(Model.Addition addition)
        {
            return 
                new Raw.Addition()
                {
                    Modifications = Generate(addition.ModificationNames),
                    From = addition.From,
                    To = addition.To
                };
        }

        /// <summary>
        /// Splits on ';' and adds each piece to a set, so duplicates collapse and order is lost:
        /// "a;b;a" gives {a, b}, and joining it back may give "b;a". A null argument throws from
        /// Split.
        /// </summary>
        public static HashSet<string> Generate(string rawModifications)
        {
            HashSet<string> set = new HashSet<string>();

            foreach(string str in rawModifications.Split(';'))
            {
                set.Add(str);
            }

            return set;
        }

        private static string Generate(HashSet<string> modificationNames)
        {
            return string.Join(";", modificationNames);
        }
    }
}
