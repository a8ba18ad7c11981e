/*
 * Generates one raw list's transactions, starting from the Files set that Files.Generate returns
 * for that list's version.
 */
using Most.Configuration.Model.Raw;
using Most.Engine.Model;
using Most.Web;
using System;
using System.Threading;

namespace Most.Engine.Factory.Model.Shared
{
  static public class Transactions
  {
    static public Engine.Model.Transactions Generate(Configuration.Model.Raw.Transactions rawTransactions, CancellationToken cancellationToken)
    {
      return Engine.Factory.Model.Transactions.Generate(Files.Generate(rawTransactions.Version), rawTransactions, cancellationToken);
    }
  }
}
