/*
 * Plans a configuration update. Raw lists are processed in From order, and only the transactions
 * beyond those the local configuration already records are turned into engine transactions. Each
 * such version's entries come after a download of its transaction file. When any version had new
 * entries, the configurations index is downloaded last. One Files set, started from
 * Files.Generate(null), is shared across all versions.
 */
using Most.Configuration.Model;
using Most.Configuration.Model.Raw;
using Configurations = Most.Configuration.Model.Configurations;
using Most.Engine.Model;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Most.Engine.Factory.Model.Update
{
  public static class Transactions
  {
    static public Engine.Model.Transactions Generate(Configurations configurations, List<Configuration.Model.Raw.Transactions> values, CancellationToken cancellationToken)
    {
      var files = Files.Generate(null);
      var transactions = new Engine.Model.Transactions();
      var updated = false;
      foreach (var rawTransactions in Engine.Factory.Model.Transactions.Sort(values))
      {
        var newTransactions = SelectNewTransactions(configurations, rawTransactions);
        // A version with nothing new adds no transactions, not even its transaction file.
        if (0 < newTransactions.Count)
        {
          updated = true;
          transactions.Append(Transaction.File.Transactions.Generate(newTransactions.Version, cancellationToken));
          var newTransactions2 = Engine.Factory.Model.Transactions.Generate(files, newTransactions, cancellationToken);
          transactions.Append(newTransactions2);
        }
      }
      if (updated)
      {
        transactions.Append(Transaction.File.Configurations.Generate(cancellationToken));
      }
      return transactions;
    }

    static Configuration.Model.Raw.Transactions SelectNewTransactions(Configurations configurations, Configuration.Model.Raw.Transactions rawTransactions)
    {
      // A version missing locally counts as 0 known transactions. The new list is built from the
      // raw list and that count.
      var count = configurations.TryGetValue(rawTransactions.Version, out Configuration.Model.Configuration configuration)
         ? configuration.Transactions.Count
         : 0;
      return new Configuration.Model.Raw.Transactions(rawTransactions, count);
    }

    static class ObsoleteConfigurations
    {
      static public Engine.Model.Transactions Generate(Configurations configurations, List<Configuration.Model.Raw.Transactions> values, CancellationToken cancellationToken)
      {
        var transactions = new Engine.Model.Transactions();
        // Each local configuration whose version no raw list names gets a Remove for its whole
        // cache folder, with no modification name and id 0.
        foreach (var configuration in Select(configurations, values))
        {
          var path = Configuration.Storage.Raw.Storage.Cache.Combine(configuration.Version);
          var transaction = Transaction.Remove.Generate(null, path, 0, cancellationToken);
          transactions.Append(transaction);
        }
        return transactions;
      }


      static List<Configuration.Model.Configuration> Select(Configurations configurations, List<Configuration.Model.Raw.Transactions> values)
      {
        var hashSet = new HashSet<string>(from rawTransactions in values
                                          select rawTransactions.Version);
        var buffer = new List<Configuration.Model.Configuration>();
        foreach (var configuration in configurations.Values)
        {
          if (!hashSet.Contains(configuration.Version))
          {
            buffer.Add(configuration);
          }
        }
        return buffer;
      }
    }
  }
}
