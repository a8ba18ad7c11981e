/*
 * An ordered list of a modification's files. Clone makes a deep copy, and equality and hashing
 * work over the sequence of transaction numbers.
 */
namespace Most.Modification.Model
{
    using System;
    using System.Collections.Generic;

    public partial class Modification
    {
        public class Files : List<File>, ICloneable
        {
            public virtual object Clone()
            {
                Files copy = new Files();
                foreach (var item in this)
                    copy.Add((File)item.Clone());
                return copy;
            }
            /// <summary>
            /// Compares position by position, so [10, 11] and [11, 10] are unequal. Only
            /// transactions count, as in File.Equals.
            /// </summary>
            public override bool Equals(object obj)
            {
                // invoke for detech modifications diff
                if (obj is Files o)
                {
                    if (this.Count != o.Count)
                        return false;

                    for (int i = 0; i < this.Count; i++)
                    {
                        File file = this[i];
                        File anotherFile = o[i];
                        if (file.Transaction != anotherFile.Transaction)
                            return false;
                    }
                    return true;
                }
                return false;
            }
            /// <summary>
            /// Combined in order, as Equals compares: [10,11] and [11,10] hash differently, and a
            /// repeated file does not cancel out.
            /// </summary>
            public override int GetHashCode()
            {
                // Seeded with int.MaxValue, so an empty list hashes to int.MaxValue. unchecked
                // lets the multiply wrap on overflow instead of throwing when overflow checking is
                // on.
                int code = int.MaxValue;

                foreach (var file in this)
                    code = unchecked(code * 31 + file.GetHashCode());

                return code;
            }
        }
    }
}
