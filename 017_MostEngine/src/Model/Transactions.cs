/*
 * A list of transactions that also totals their Size and DownloadSize as items are appended. Only
 * the Append overloads keep those totals; the inherited List methods change the items without
 * updating them. SortItems builds a copy ordered by transaction type.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Most.Engine.Model
{
    /// <summary>
    /// Коллекция транзакций
    /// </summary>
    public class Transactions : List<Transaction>
    {
        public Transactions() : base() { }
        public Transactions(Transaction transaction) : base()
        {
            Append(transaction);
        }
        public Transactions(Transaction transaction1, Transaction transaction2) : base()
        {
            Append(transaction1);
            Append(transaction2);
        }
        public long Size { get; set; }
        public long DownloadSize { get; set; }

        /// <summary>
        /// Добавляет транзакцию
        /// </summary>
        /// <param name="transaction">Транзакция для добавления</param>
        public void Append(Transaction transaction)
        {
            // Null transactions are skipped, so the constructors accept nulls. For example, new
            // Transactions(a, null) holds one item with a's sizes.
            if (transaction != null)
            {
                Add(transaction);
                Size = Size + transaction.Size;
                DownloadSize = DownloadSize + transaction.DownloadSize;
            }
        }

        /// <summary>
        /// Добавляет коллекцию транзакций
        /// </summary>
        /// <param name="transactions">Транзакции для добавления</param>
        public void Append(Transactions transactions)
        {
            if (transactions != null)
            {
                // Adds the other collection's stored totals rather than re-summing its items, so
                // those totals must already be right.
                AddRange(transactions);
                Size = Size + transactions.Size;
                DownloadSize = DownloadSize + transactions.DownloadSize;
            }
        }

        /// <summary>
        /// Сортирует элементы по типу
        /// </summary>
        /// <returns>Отсортированная коллекция транзакций</returns>
        public Transactions SortItems()
        {
            var result = new Transactions();
            result.DownloadSize = DownloadSize;
            result.Size = Size;
            // Resulting order is loads, copies, unpacks whose path contains '!', other unpacks,
            // patch-ups, then everything else in its original order. Types are matched exactly, so
            // subclasses of these types fall into the last group. The totals are copied unchanged.
            result.AddRange(this.Where(A => A.GetType().Equals(typeof(Load))));
            result.AddRange(this.Where(A => A.GetType().Equals(typeof(Copy))));
            result.AddRange(this.Where(A => A.GetType().Equals(typeof(Unpack)) && A.Path.Contains("!")));
            result.AddRange(this.Where(A => A.GetType().Equals(typeof(Unpack)) && !A.Path.Contains("!")));
            result.AddRange(this.Where(A => A.GetType().Equals(typeof(PatchUp))));
            // Contains is a linear search run for each item, so this last pass costs time
            // quadratic in the count.
            result.AddRange(this.Where(A => !result.Contains(A)));
            return result;
        }
    }
}
