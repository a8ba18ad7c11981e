/*
 * Serialized transaction log with Version and From attributes, holding transactions of the base
 * type and its subclasses. Types lists the base transaction class together with Copy, Load, Move
 * and Remove. The copying constructor takes the tail of another log from a start index, while
 * Clone copies the whole log; both clone each transaction. Equality needs equal From and Version,
 * an equal count and pairwise-equal entries in order.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Most.Configuration.Model.Raw.Transaction;

namespace Most.Configuration.Model.Raw
{
    public class Transactions : List<Transaction.Transaction>, ICloneable
    {
        public static Type[] Types = new Type[]
        {
            typeof(Transaction.Transaction),
            typeof(Copy), 
            typeof(Load), typeof(Move), 
            typeof(Remove)
        };

        public Transactions()
        {

        }

        public Transactions(string version, string from = null)
        {
            Version = version;
            From = from;
        }

        /// <summary>
        /// Copies Version and From, then clones the entries from startIndex to the end: a log of 5
        /// with startIndex 3 yields clones of entries 3 and 4. A startIndex at or past Count gives
        /// an empty log, and a negative one throws when indexing.
        /// </summary>
        public Transactions(Transactions transactions, int startIndex)
        {
            Version = transactions.Version;
            From = transactions.From;

            for (int i = startIndex; i < transactions.Count; i++)
            {
                Add((Transaction.Transaction)transactions[i].Clone());
            }
        }

        
        [System.Xml.Serialization.XmlAttribute]
        [DefaultValue(null)]
        public string Version { get; set; }

        [System.Xml.Serialization.XmlAttribute]
        [DefaultValue(null)]
        public string From { get; set; }

        public object Clone()
        {
            Transactions another = new Transactions
            {
                Version = Version,
                From = From
            };

            foreach (Transaction.Transaction transaction in this)
            {
                another.Add((Transaction.Transaction)transaction.Clone());
            }

            return another;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            Transactions entity = obj as Transactions;

            if (entity == null)
            {
                return false;
            }

            if(entity.From != From)
            {
                return false;
            }

            if (entity.Version != Version)
            {
                return false;
            }

            if (entity.Count != Count)
            {
                return false;
            }

            for (int i = 0; i < Count; i++)
            {
                if (!this[i].Equals(entity[i]))
                {
                    return false;
                }
            }

            return true;
        }

        public override int GetHashCode()
        {
            // Seeds the hash with the hashes of Version and From, using int.MaxValue for each that
            // is null. If both are null they cancel to 0 before the entries are XORed in.
            int hashCode = (Version?.GetHashCode() ?? int.MaxValue) ^ (From?.GetHashCode() ?? int.MaxValue);

            foreach (Transaction.Transaction item in this)
            {
                hashCode ^= item.GetHashCode();
            }

            return hashCode;
        }
    }
}
