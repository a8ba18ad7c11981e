/*
 * A set of file paths with overloads that add or remove a transaction by its Path. A null
 * transaction gives false, as does adding a path already present or removing one that is absent.
 */
using System.Collections.Generic;

namespace Most.Engine.Model
{
    /// <summary>
    /// Файлы в транзакциях
    /// </summary>
    public class Files : HashSet<string>
    {
        public bool Add(Transaction transaction)
        {
            var result = (transaction != null);
            if (result)
                result = Add(transaction.Path);
            return result;
        }
        public bool Remove(Transaction transaction)
        {
            var result = (transaction != null);
            if (result)
                result = Remove(transaction.Path);
            return result;
        }
    }

}
