/*
 * Holds four game file lists: expected and actual for res_mods, and expected and actual for mods.
 * Clone copies each list through its own Clone.
 */
namespace Most.Modification.Model
{
    using System;

    public partial class Modifications
    {
        public class FileCollection : ICloneable
        {
            public virtual object Clone()
            {
                // Null lists stay null in the copy.
                return new FileCollection
                {
                    ResModsExpected = (Most.Game.Model.Files)this.ResModsExpected?.Clone(),
                    ResModsActual = (Most.Game.Model.Files)this.ResModsActual?.Clone(),
                    ModsActual = (Most.Game.Model.Files)this.ModsActual?.Clone(),
                    ModsExpected = (Most.Game.Model.Files)this.ModsExpected?.Clone()
                };
            }

            public Most.Game.Model.Files ResModsExpected { get; set; }
            public Most.Game.Model.Files ResModsActual { get; set; }
            public Most.Game.Model.Files ModsExpected { get; set; }
            public Most.Game.Model.Files ModsActual { get; set; }

            /// <summary>
            /// Unlike Clone, Reset does not check for null, so all four lists must be set before it
            /// is called.
            /// </summary>
            public void Reset()
            {
                ResModsExpected.Reset();
                ResModsActual.Reset();
                ModsActual.Reset();
                ModsExpected.Reset();
            }
        }
    }
}
