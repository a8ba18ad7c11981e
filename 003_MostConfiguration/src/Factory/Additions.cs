/*
 * Builds the model's collection of additions from the serialized list, and builds the list back
 * from the model. On the way in, each addition is stored under its set of modification names, and
 * every name is also gathered into CompleteSet. On the way out, the configuration's Version is
 * attached and each stored addition is turned back into its raw form. A null input on either side
 * yields null rather than an empty collection.
 */
using System;
using System.Collections.Generic;
using Raw = Most.Configuration.Model.Raw;

namespace Most.Configuration.Factory
{
    public static class Additions
    {
        public static Model.Additions Generate(Raw.Additions rawAdditions)
        {
            Model.Additions additions =  null;

            if (rawAdditions != null)
            {
                additions = new Model.Additions();

                additions.CompleteSet = new HashSet<string>();

                foreach (Raw.Addition rawAddition in rawAdditions)
                {
                    Model.Addition addition = Addition.Generate(rawAddition);

                    additions[addition.ModificationNames] = addition;
                    // CompleteSet ends as the union of the names of all additions: {a, b} and {b,
                    // c} give {a, b, c}.
                    additions.CompleteSet.UnionWith(addition.ModificationNames);
                }
            }

            return additions;
        }

        public static Raw.Additions Generate(Model.Configuration configuration)
        {
            Raw.Additions additions = null;

            if (configuration != null && configuration.Additions != null)
            {
                additions = new Raw.Additions();

                additions.Version = configuration.Version;

                foreach (Model.Addition addition in configuration.Additions.Values)
                {
                    Raw.Addition rawAddition = Addition.Generate(addition);

                    additions.Add(rawAddition);
                }
            }

            return additions;
        }
    }
}
