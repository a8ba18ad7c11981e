/*
 * Produces the download plan for several raw transaction lists. Sort puts each list after the one
 * its From names. One shared Files set lets a later list's Copy or Move find files that an earlier
 * list created.
 */
using Most.Configuration.Model.Raw;
using Most.Engine.Model;
using System.Collections.Generic;
using System.Threading;

namespace Most.Engine.Factory.Model.Download
{
  static public class Transactions
  {
    static public Engine.Model.Transactions Generate(List<Configuration.Model.Raw.Transactions> values, CancellationToken cancellationToken)
    {
      var files = new Engine.Model.Files();
      var transactions = new Engine.Model.Transactions();

      foreach (var rawTransactions in Engine.Factory.Model.Transactions.Sort(values))
      {
        var newTransactions = Engine.Factory.Model.Transactions.Generate(files, rawTransactions, cancellationToken);
        transactions.Append(newTransactions);
      }

      return transactions;
    }
  }
}
