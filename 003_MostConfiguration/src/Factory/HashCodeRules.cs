/*
 * Builds the hash code rules from the configuration's file actions, then adds Exclude rules for
 * two fixed file names on every call, so the readme and the modifications config file are left out
 * whatever the input lists.
 */
using Most.Game.Factory;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Most.Configuration.Factory
{
    public static class HashCodeRules
    {
        public static Game.Model.HashCodeRules Generate(List<Game.Model.Raw.FileAction> rawFileActions)
        {
            Game.Model.HashCodeRules hashCodeRules = Most.Game.Factory.Model.HashCodeRules.Generate(rawFileActions);

            hashCodeRules.Add("readme.txt", Game.Model.HashCodeRules.Action.Exclude);
            hashCodeRules.Add("Korabli.Most.Modifications.config", Game.Model.HashCodeRules.Action.Exclude);

            return hashCodeRules;
        }
    }
}
