/*
 * Turns the raw file-action list read from XML into a lookup of hash rules. A null list gives
 * empty rules. Duplicate names make Dictionary.Add throw.
 */
using System.Collections.Generic;
using Most.Game.Model.Raw;

namespace Most.Game.Factory.Model
{
    public static class HashCodeRules
    {
        public static Most.Game.Model.HashCodeRules Generate(List<FileAction> rawFileActions)
        {
            var identityRules = new Most.Game.Model.HashCodeRules();

            if (rawFileActions != null)
            {
                foreach (var rawFileAction in rawFileActions)
                {
                    // The int is cast straight to the enum, so an unlisted number stays an unnamed
                    // value and adds nothing to the file hash.
                    identityRules.Add(rawFileAction.Name, (Most.Game.Model.HashCodeRules.Action)rawFileAction.Action);
                }
            }

            return identityRules;
        }
    }
}
