/*
 * Converts a whole transaction list between raw and model form, carrying the list's From value and
 * passing each entry to Transaction.Generate.
 */
using RawTransactions = Most.Configuration.Model.Raw.Transactions;

namespace Most.Configuration.Factory
{
  public static class Transactions
  {
    public static Model.Transactions Generate( RawTransactions rawTransactions )
    {
      Model.Transactions transactions = null;

      if( rawTransactions != null )
      {
        transactions = new Model.Transactions() { From = rawTransactions.From };

        foreach( var rawTransaction in rawTransactions )
        {
          // The list's From is passed to every entry, but only copies and moves store it.
          var transaction = Transaction.Generate( rawTransaction, transactions.From );
          transactions.Add( transaction );
        }
      }

      return transactions;
    }

    public static RawTransactions Generate( Model.Configuration configuration )
    {
      RawTransactions rawTransactions = null;

      // Returns null when there is no configuration or no transaction list; Version comes from the
      // configuration, not from the list.
      if( configuration != null && configuration.Transactions != null )
      {
        rawTransactions = new RawTransactions {
          Version = configuration.Version,
          From = configuration.Transactions.From
        };

        foreach( var transaction in configuration.Transactions )
        {
          var rawTransaction = Transaction.Generate( transaction );
          rawTransactions.Add( rawTransaction );
        }
      }

      return rawTransactions;
    }
  }
}
