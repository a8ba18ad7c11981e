/*
 * Wraps one application upgrade into a transaction list that holds a single Load, built from the
 * upgrade's URL, size and target path.
 */
using Talritra.Application.Model;
using Most.Engine.Model;
using System.Threading;

namespace Most.Engine.Factory.Model.Upgrade
{
  static public class Transactions
  {
    static public Engine.Model.Transactions Generate(Talritra.Application.Model.Upgrade upgrade, CancellationToken cancellationToken)
    {
      return Generate(upgrade.Url, upgrade.Size, upgrade.Path, cancellationToken);
    }

    static public Engine.Model.Transactions Generate(string url, long size, string path, CancellationToken cancellationToken)
    {
      var transactions = new Engine.Model.Transactions();
      // An empty path yields a null transaction, and a size of 0 or less becomes 1.
      var transaction = Transaction.Upgrade.Generate(url, size, path, cancellationToken);
      transactions.Append(transaction);
      return transactions;
    }
  }
}
