/*
 * Converts single transactions between raw and model form by dispatching on the exact runtime type
 * through two lookup tables, one for each direction. Each handler casts to its concrete type and
 * copies fields, and Id converts numeric ids between their string and integer forms. The from
 * string is supplied by the caller and stored only on copies and moves.
 */
using System.Collections.Generic;

using ModelTransaction = Most.Configuration.Model.Transaction;
using RawTransaction = Most.Configuration.Model.Raw.Transaction;
using RawCopy = Most.Configuration.Model.Raw.Transaction.Copy;
using RawMove = Most.Configuration.Model.Raw.Transaction.Move;
using RawLoad = Most.Configuration.Model.Raw.Transaction.Load;
using RawRemove = Most.Configuration.Model.Raw.Transaction.Remove;

namespace Most.Configuration.Factory
{
  public static class Transaction
  {
    private delegate ModelTransaction.Transaction GeneratorHandler( RawTransaction.Transaction rawTransaction, string from );
    private delegate RawTransaction.Transaction RawGeneratorHandler( ModelTransaction.Transaction transaction );

    /// <summary>
    /// Each method group picks the overload whose signature matches the delegate, so the same four
    /// names fill both tables. Lookup uses GetType, so only these exact classes are found: a
    /// subclass or an unlisted type makes the indexer throw KeyNotFoundException.
    /// </summary>
    private static readonly Dictionary<System.Type, GeneratorHandler> Generator = new Dictionary<System.Type, GeneratorHandler>
    {
      { typeof( RawCopy ), Copy }, { typeof( RawMove ), Move }, { typeof( RawLoad ), Load }, { typeof( RawRemove ), Remove }
    };

    private static readonly Dictionary<System.Type, RawGeneratorHandler> RawGenerator = new Dictionary<System.Type, RawGeneratorHandler>
    {
      { typeof( ModelTransaction.Copy ), Copy }, { typeof( ModelTransaction.Move ), Move }, { typeof( ModelTransaction.Load ), Load }, { typeof( ModelTransaction.Remove ), Remove }
    };

    public static ModelTransaction.Transaction Generate( RawTransaction.Transaction rawTransaction, string from )
    {
      // A null rawTransaction throws on GetType before any lookup happens.
      return Generator[rawTransaction.GetType()].Invoke( rawTransaction, from );
    }

    public static RawTransaction.Transaction Generate( ModelTransaction.Transaction transaction )
    {
      return RawGenerator[transaction.GetType()].Invoke( transaction );
    }

    private static ModelTransaction.Transaction Copy( RawTransaction.Transaction rawTransaction, string from )
    {
      var r = ( RawCopy )rawTransaction;

      // A raw Size of zero or less becomes 1, so 0 gives 1 and 5 stays 5; Move and Load apply the
      // same rule.
      return new ModelTransaction.Copy
      {
        From = from,
        IsRequired = r.IsRequired,
        Timestamp = r.Timestamp,
        Id = Id.Generate( r.Id ),
        Path = r.Path,
        Size = rawTransaction.Size > 0 ? rawTransaction.Size : 1,
        Destination = r.Destination,
      };
    }

    private static ModelTransaction.Transaction Move( RawTransaction.Transaction rawTransaction, string from )
    {
      var r = ( RawMove )rawTransaction;

      return new ModelTransaction.Move
      {
        From = from,
        IsRequired = r.IsRequired,
        Timestamp = r.Timestamp,
        Id = Id.Generate( r.Id ),
        Path = r.Path,
        Size = rawTransaction.Size > 0 ? rawTransaction.Size : 1,
        Destination = r.Destination,
      };
    }

    /// <summary>
    /// Unlike copies and moves, loads don't receive From.
    /// </summary>
    private static ModelTransaction.Transaction Load( RawTransaction.Transaction rawTransaction, string from )
    {
      var r = ( RawLoad )rawTransaction;

      return new ModelTransaction.Load
      {
        IsRequired = r.IsRequired,
        Timestamp = r.Timestamp,
        Id = Id.Generate( r.Id ),
        Path = r.Path,
        Size = rawTransaction.Size > 0 ? rawTransaction.Size : 1,
        Destination = r.Destination,
      };
    }

    /// <summary>
    /// Removes keep only timestamp, path and destination when read; Id and IsRequired are not read,
    /// and Size is always 1.
    /// </summary>
    private static ModelTransaction.Transaction Remove( RawTransaction.Transaction rawTransaction, string from )
    {
      var r = ( RawRemove )rawTransaction;

      return new ModelTransaction.Remove
      {
        Timestamp = r.Timestamp,
        Path = r.Path,
        Size = 1,
        Destination = r.Destination,
      };
    }

    private static RawTransaction.Transaction Copy( ModelTransaction.Transaction transaction )
    {
      var t = ( ModelTransaction.Copy )transaction;

      return new RawCopy
      {
        IsRequired = t.IsRequired,
        Timestamp = t.Timestamp,
        Id = Id.Generate( t.Id ),
        Path = t.Path,
        Size = t.Size,
        Destination = t.Destination,
      };
    }

    private static RawTransaction.Transaction Move( ModelTransaction.Transaction transaction )
    {
      var t = ( ModelTransaction.Move )transaction;

      return new RawMove
      {
        IsRequired = t.IsRequired,
        Timestamp = t.Timestamp,
        Id = Id.Generate( t.Id ),
        Path = t.Path,
        Size = t.Size,
        Destination = t.Destination,
      };
    }

    private static RawTransaction.Transaction Load( ModelTransaction.Transaction transaction )
    {
      var t = ( ModelTransaction.Load )transaction;

      return new RawLoad
      {
        IsRequired = t.IsRequired,
        Timestamp = t.Timestamp,
        Id = Id.Generate( t.Id ),
        Path = t.Path,
        Size = t.Size,
        Destination = t.Destination,
      };
    }

    /// <summary>
    /// Writing a remove sets Size to 0, while reading one sets it to 1.
    /// </summary>
    private static RawTransaction.Transaction Remove( ModelTransaction.Transaction transaction )
    {
      var t = ( ModelTransaction.Remove )transaction;

      return new RawRemove
      {
        Timestamp = t.Timestamp,
        Id = Id.Generate( t.Id ),
        Path = t.Path,
        Size = 0,
        Destination = t.Destination,
      };
    }

    public static class Id
    {
      /// <summary>
      /// Any text that int.TryParse rejects, such as null, non-numeric text or a value outside the
      /// int range, gives 0; for example, "12" gives 12 and "abc" gives 0.
      /// </summary>
      public static int Generate( string rawId )
      {
        if( !int.TryParse( rawId, out int id ) )
          return 0;

        return id;
      }

      /// <summary>
      /// Zero and negative values give null, so an id that failed to parse is written back as null
      /// rather than "0"; for example, 12 gives "12" and -3 gives null.
      /// </summary>
      public static string Generate( int id )
      {
        if( id <= 0 )
          return null;

        return id.ToString();
      }
    }
  }
}
