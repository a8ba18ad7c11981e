/*
 * Expands raw transaction lists into engine transactions and orders lists by their From links.
 * Generate handles one list. Sort gives the order in which callers pass lists through Generate
 * with a shared Files set.
 */
using Most.Configuration.Model.Raw;
using Most.Engine.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Most.Engine.Factory.Model
{
  public static class Transactions
  {
    static public Engine.Model.Transactions Generate(Engine.Model.Files files, Configuration.Model.Raw.Transactions rawTransactions, CancellationToken cancellationToken)
    {
      var set = new HashSet<string>();
      var transactions = new Engine.Model.Transactions();

      // Walking from the last entry backwards keeps only the newest entry for each path. For
      // example, [Load a, Remove b, Copy a] handles Copy a, then Remove b, and skips Load a.
      // Reverse then restores forward order.
      for (var i = rawTransactions.Count - 1; 0 <= i; i--)
      {
        var rawTransaction = rawTransactions[i];
        try
        {
          if (set.Contains(rawTransaction.Path))
          {
            continue;
          }
          var newTransactions = Transaction.Generate(files, rawTransactions, rawTransaction, null, cancellationToken);
          transactions.Append(newTransactions);
          // A path is marked only after its entry has succeeded.
          set.Add(rawTransaction.Path);
        }
        catch (Exception exception)
        {
          throw new InvalidTransaction(rawTransaction.Timestamp, rawTransaction.Path, exception);
        }
      }
      transactions.Reverse();
      return transactions;
    }

    static public List<Configuration.Model.Raw.Transactions> Sort(List<Configuration.Model.Raw.Transactions> transactions)
    {
      var buffer = new List<Configuration.Model.Raw.Transactions>();
      while (0 < transactions.Count)
      {
        var value = transactions.First();
        Displace(value, transactions, buffer);
      }
      return buffer;
    }

    static void Displace(Configuration.Model.Raw.Transactions value, List<Configuration.Model.Raw.Transactions> source, List<Configuration.Model.Raw.Transactions> destination)
    {
      // Removing the item before searching for its predecessor lets the recursion end even if From
      // links form a cycle. Sort empties the list it is given; for example, [v3 from v2, v1, v2
      // from v1] becomes [v1, v2, v3].
      source.Remove(value);
      if (!string.IsNullOrEmpty(value.From))
      {
        var previous = source.Where(item => item.Version == value.From).FirstOrDefault();
        if (previous != null)
        {
          Displace(previous, source, destination);
        }
      }
      destination.Add(value);
    }
  }
}
