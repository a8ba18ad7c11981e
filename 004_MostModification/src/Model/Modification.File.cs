/*
 * Describes one file of a modification package or patch. Clone is shallow, and identity rests on
 * the transaction number alone.
 */
namespace Most.Modification.Model
{
    using System;

    public partial class Modification
    {
        public class File : ICloneable
        {
            public virtual object Clone()
            {
                return MemberwiseClone();
            }
            public TransactionDestination Destination { get; set; }
            public string Path { get; set; }
            public long Size { get; set; }
            public int Transaction { get; set; }

            /// <summary>
            /// Path, Size and Destination are ignored, so two files with the same transaction
            /// compare equal even if they differ otherwise.
            /// </summary>
            public override bool Equals(object obj)
            {
                // invoke for detect modifications diff
                if (obj is File o)
                    return Transaction == o.Transaction;
                else
                    return false;
            }
            public override int GetHashCode()
            {
                return Transaction.GetHashCode();
            }
        }
    }
}
