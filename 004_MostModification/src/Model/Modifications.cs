/*
 * A set of modifications with a timestamp, the recorded file lists and change notification. Equals
 * and Match compare cached XOR hashes of the members, ignoring Timestamp and Files. Only
 * NotifyContainerChanged clears the caches, so code that adds or removes members must call it
 * before the next comparison, as Reset does.
 */
namespace Most.Modification.Model
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Talritra;
    using Talritra.Application;

    public partial class Modifications : HashSet<Modification>, ICloneable, INotifyContainerChanged
    {
        private ContainerChangedNotifier containerChangedNotifier = new ContainerChangedNotifier();
        public DateTime Timestamp { get; set; } = DateTime.UtcNow;
        /// <summary>
        /// Deep copy. The copy starts with empty hash caches and computes its own on first use.
        /// </summary>
        public virtual object Clone()
        {
            Modifications copy = new Modifications
            {
                Timestamp = this.Timestamp,
                Files = (FileCollection)this.Files?.Clone()
            };
            foreach (var item in this)
                copy.Add((Modification)item.Clone());

            return copy;
        }

        public FileCollection Files { get; set; }

        public void Suspend()
        {
            containerChangedNotifier.Suspend();
        }
        public void Resume()
        {
            containerChangedNotifier.Resume();
        }
        public void NotifyContainerChanged()
        {
            hashCode = namesHashCode = null;    // reset hash cases
            containerChangedNotifier.NotifyContainerChanged();
        }
        public event NotifyContainerChangedEventHandler ContainerChanged
        {
            add { containerChangedNotifier.ContainerChanged += value; }
            remove { containerChangedNotifier.ContainerChanged -= value; }
        }

        public HashSet<string> Names => new HashSet<string>(this.Select(item => item.Name));

        /// <summary>
        /// Clear empties the members, and NotifyContainerChanged then drops the cached hashes so
        /// later comparisons see the empty set.
        /// </summary>
        public void Reset()
        {
            Suspend();
            Timestamp = DateTime.UtcNow;
            Clear();
            Files?.Reset();
            NotifyContainerChanged();
            Resume();
        }

        public bool IsEmpty => Count == 0;

        /// <summary>
        /// Compares hash values only, so two different sets whose XOR happens to coincide also
        /// match.
        /// </summary>
        public bool Match(Modifications modifications)
        {
            if (modifications == null)
                return false;
            else
                return GetHashCode() == modifications.GetHashCode();
        }
        public bool MatchNames(Modifications modifications)
        {
            if (modifications == null)
                return false;
            else
                return GetNamesHashCode() == modifications.GetNamesHashCode();
        }

        /// <remarks> time ensignificant </remarks>
        public override bool Equals(object obj)
        {
            // invoke for installation
            // invoke for Modifications.Match
            if (obj is Modifications o)
                return GetHashCode() == o.GetHashCode();
            else
                return false;
        }
        /// <remarks> time ensignificant </remarks>
        private int? hashCode;
        public override int GetHashCode()
        {
            if (!hashCode.HasValue)
            {
                // XOR makes the result independent of enumeration order, and an empty set gives
                // int.MaxValue. Members hashing 5 and 3 give int.MaxValue ^ 5 ^ 3.
                int code = int.MaxValue;

                foreach (Modification modification in this)
                    code ^= modification.GetHashCode();

                hashCode = code;
            }

            return hashCode.Value;
        }
        /// <remarks> time ensignificant </remarks>
        private int? namesHashCode;
        /// <summary>
        /// Same scheme over names only; a null name contributes int.MaxValue.
        /// </summary>
        public int GetNamesHashCode()
        {
            if (!namesHashCode.HasValue)
            {
                int code = int.MaxValue;

                foreach (Modification modification in this)
                    code ^= modification.GetNameHashCode();

                namesHashCode = code;
            }

            return namesHashCode.Value;
        }
    }
}
