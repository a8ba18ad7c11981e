/*
 * Converts raw configuration transactions into engine transactions, and also builds engine
 * transactions directly for the install, update and upgrade factories. Raw entries are routed by
 * their exact runtime type, through the Generator table, to the Load, Copy, Move or Remove
 * handler. The handlers read and update the shared Files set: Load, Copy and Move add their
 * target, while Move and Remove take a path out. Later handlers use that membership to choose
 * between copying and downloading, or to decide whether a remove is needed. A Load, Copy or Move
 * never carries a Size below 1, and a Remove always has Size 0.
 */
using Most.Configuration.Factory;
using Most.Configuration.Model.Raw;
using Most.Configuration.Storage.Raw;
using Most.Engine.Model;
using Most.Web;
using System;
using System.Collections.Generic;
using System.Threading;

namespace Most.Engine.Factory.Model
{
  public static class Transaction
  {
    delegate Engine.Model.Transactions GeneratorHandler(Engine.Model.Files files, Configuration.Model.Raw.Transactions rawTransactions, Configuration.Model.Raw.Transaction.Transaction rawTransaction, string modificationName, CancellationToken cancellationToken);

    /// <summary>
    /// Lookup uses the exact type, so a subclass of one of these raw types is not found. Unpack and
    /// Patch have no raw form in this table.
    /// </summary>
    static readonly Dictionary<Type, GeneratorHandler> Generator = new Dictionary<Type, GeneratorHandler>
    {
      { typeof(Configuration.Model.Raw.Transaction.Copy), Copy.Generate },
      { typeof(Configuration.Model.Raw.Transaction.Load), Load.Generate },
      { typeof(Configuration.Model.Raw.Transaction.Move), Move.Generate },
      { typeof(Configuration.Model.Raw.Transaction.Remove), Remove.Generate }
    };

    static public Engine.Model.Transactions Generate(Engine.Model.Files files, Configuration.Model.Raw.Transactions rawTransactions, Configuration.Model.Raw.Transaction.Transaction rawTransaction, string modificationName, CancellationToken cancellationToken)
    {
      // An unlisted type makes the indexer throw KeyNotFoundException, which Transactions.Generate
      // wraps in InvalidTransaction.
      var generator = Generator[rawTransaction.GetType()];
      var transactions = generator(files, rawTransactions, rawTransaction, modificationName, cancellationToken);
      return transactions;
    }

    static public class Load
    {
      /// <summary>
      /// Returns null when the entry is not a Load. It also returns null when the entry is required
      /// but a protected copy is already tracked, or not required with nothing tracked at its path.
      /// A required, tracked but unprotected file is downloaded again.
      /// </summary>
      static public Engine.Model.Transactions Generate(Engine.Model.Files files, Configuration.Model.Raw.Transactions rawTransactions, Configuration.Model.Raw.Transaction.Transaction rawTransaction, string modificationName, CancellationToken cancellationToken)
      {
        Engine.Model.Transactions transactions = null;
        var rawLoad = rawTransaction as Configuration.Model.Raw.Transaction.Load;
        if (rawLoad != null)
        {
          // The target is the cache folder of this list's version plus the entry's relative path.
          var path = Configuration.Storage.Raw.Storage.Cache.Combine(rawTransactions.Version, rawTransaction.Path);

          if (rawLoad.IsRequired)
          {
            if (!files.Contains(path) || !rawLoad.IsProtected)
            {
              var url = Host.Combine(rawTransactions.Version, rawTransaction.Path);
              var id = Configuration.Factory.Transaction.Id.Generate(rawTransaction.Id);
              var size = rawTransaction.Size;
              var transaction = Generate(url, id, path, size, modificationName, cancellationToken);
              // Tracking the new file lets later entries that share this Files set copy or move
              // it.
              files.Add(transaction);
              transactions = new Engine.Model.Transactions(transaction);
            }
          }
          else if (files.Contains(path))
          {
            // An entry that is no longer required removes the tracked file.
            transactions = Remove.Generate(files, rawTransactions, rawTransaction, modificationName, cancellationToken);
          }
        }
        return transactions;
      }

      static public Engine.Model.Transaction Generate(string url, int id, string path, long size, string modificationName, CancellationToken cancellationToken)
      {
        Engine.Model.Transaction transaction = null;
        if (!string.IsNullOrEmpty(path))
        {
          // A size of 0 or less becomes 1. For example, size 0 is recorded as Size 1 and
          // DownloadSize 1.
          if (size <= 0)
          {
            size = 1;
          }
          transaction = new Engine.Model.Load
          {
            ModificationName = modificationName,
            Url = url,
            Id = id,
            Path = path,
            Size = size,
            DownloadSize = size,
            CancellationToken = cancellationToken,
          };
        }
        return transaction;
      }
    }

    static public class Copy
    {
      static public Engine.Model.Transactions Generate(Engine.Model.Files files, Configuration.Model.Raw.Transactions rawTransactions, Configuration.Model.Raw.Transaction.Transaction rawTransaction, string modificationName, CancellationToken cancellationToken)
      {
        Engine.Model.Transactions transactions = null;
        // The source sits in the cache folder of the list's From version, under the same relative
        // path as the target.
        var from = Configuration.Storage.Raw.Storage.Cache.Combine(rawTransactions.From, rawTransaction.Path);
        if (files.Contains(from))
        {
          var to = Configuration.Storage.Raw.Storage.Cache.Combine(rawTransactions.Version, rawTransaction.Path);
          var id = Configuration.Factory.Transaction.Id.Generate(rawTransaction.Id);
          var size = rawTransaction.Size;
          var transaction = Generate(from, to, id, size, modificationName, cancellationToken);
          files.Add(transaction);
          transactions = new Engine.Model.Transactions(transaction);
        }
        else
        {
          // With no tracked source, the file is loaded instead. That returns null unless the raw
          // entry is a Load.
          transactions = Load.Generate(files, rawTransactions, rawTransaction, modificationName, cancellationToken);
        }
        return transactions;
      }

      static public Engine.Model.Transaction Generate(string from, string to, int id, long size, string modificationName, CancellationToken cancellationToken)
      {
        // DownloadSize is 0, unlike Load where it equals Size. Size is clamped to at least 1.
        return new Engine.Model.Copy
        {
          ModificationName = modificationName,
          From = from,
          Path = to,
          Id = id,
          Size = 0 < size ? size : 1,
          DownloadSize = 0,
          CancellationToken = cancellationToken
        };
      }
    }

    static public class Move
    {
      static public Engine.Model.Transactions Generate(Engine.Model.Files files, Configuration.Model.Raw.Transactions rawTransactions, Configuration.Model.Raw.Transaction.Transaction rawTransaction, string modificationName, CancellationToken cancellationToken)
      {
        Engine.Model.Transactions transactions = null;
        var from = Configuration.Storage.Raw.Storage.Cache.Combine(rawTransactions.From, rawTransaction.Path);
        if (files.Contains(from))
        {
          // Whether the entry is required is read through the Load type.
          var rawLoad = rawTransaction as Configuration.Model.Raw.Transaction.Load;
          if (rawLoad.IsRequired)
          {
            var to = Configuration.Storage.Raw.Storage.Cache.Combine(rawTransactions.Version, rawTransaction.Path);
            var id = Configuration.Factory.Transaction.Id.Generate(rawTransaction.Id);
            var size = rawTransaction.Size;
            var transaction = Generate(from, to, id, size, modificationName, cancellationToken);
            // The source leaves the set before the target is added, so the set shows the file only
            // at its new path.
            files.Remove(from);
            files.Add(transaction);
            transactions = new Engine.Model.Transactions(transaction);
          }
          else
          {
            // When the entry is not required, the file is removed under this version and then
            // under the From version. Each Remove.Generate emits a Remove only for a path that is
            // tracked.
            transactions = Remove.Generate(files, rawTransactions, rawTransaction, modificationName, cancellationToken);
            // A list whose Version is the From version makes the second Remove.Generate resolve
            // the source path.
            rawTransactions = new Configuration.Model.Raw.Transactions { Version = rawTransactions.From };
            transactions.Append(Remove.Generate(files, rawTransactions, rawTransaction, modificationName, cancellationToken));
          }
        }
        else
        {
          // An untracked source falls back to a fresh download.
          transactions = Load.Generate(files, rawTransactions, rawTransaction, modificationName, cancellationToken);
        }
        return transactions;
      }

      static public Engine.Model.Transaction Generate(string from, string to, int id, long size, string modificationName, CancellationToken cancellationToken)
      {
        return new Engine.Model.Move
        {
          ModificationName = modificationName,
          From = from,
          Path = to,
          Id = id,
          Size = 0 < size ? size : 1,
          DownloadSize = 0,
          CancellationToken = cancellationToken
        };
      }
    }

    static public class Remove
    {
      /// <summary>
      /// Also used by the update factory to delete a whole cached version folder.
      /// </summary>
      static public Engine.Model.Transaction Generate(string modificationName, string path, int id, CancellationToken cancellationToken)
      {
        return new Engine.Model.Remove
        {
          ModificationName = modificationName,
          Path = path,
          Id = id,
          Size = 0,
          DownloadSize = 0,
        };
      }

      static public Engine.Model.Transactions Generate(Engine.Model.Files files, Configuration.Model.Raw.Transactions rawTransactions, Configuration.Model.Raw.Transaction.Transaction rawTransaction, string modificationName, CancellationToken cancellationToken)
      {
        Engine.Model.Transaction transaction = null;
        // The path is resolved under the cache folder of rawTransactions.Version, which is how
        // Move points it at the From version.
        var path = Configuration.Storage.Raw.Storage.Cache.Combine(rawTransactions.Version, rawTransaction.Path);
        if (files.Contains(path))
        {
          var id = Configuration.Factory.Transaction.Id.Generate(rawTransaction.Id);
          transaction = Generate(modificationName, path, id, cancellationToken);
          // The entry is taken out of the set, so a second Remove for the same path yields no
          // transaction.
          files.Remove(transaction);
        }
        // When the path is not tracked, the result is built from a null transaction.
        return new Engine.Model.Transactions(transaction);
      }
    }

    static public class Unpack
    {
      static public Engine.Model.Transaction Generate(string from, string to, long size, string modificationName, CancellationToken cancellationToken)
      {
        // Path repeats From, the archive's cache path; the destination folder goes in To.
        return new Engine.Model.Unpack
        {
          ModificationName = modificationName,
          From = from,
          To = to,
          Path = from,
          Size = size,
          DownloadSize = 0,
          CancellationToken = cancellationToken
        };
      }
    }
    static public class Patch
    {
      static public Engine.Model.Transaction Generate(string cachePath, string clientPath, string modsPath, string patch, long size, string modificationName, CancellationToken cancellationToken)
      {
        // The patch file's cache path goes in Path. Size is taken as given, without the clamp that
        // Load, Copy and Move apply.
        return new PatchUp
        {
          ModificationName = modificationName,
          CachePath = cachePath,
          ClientPath = clientPath,
          ModsPath = modsPath,
          Path = patch,
          Size = size,
          DownloadSize = 0,
          CancellationToken = cancellationToken
        };
      }
    }

    static public class Upgrade
    {
      static public Engine.Model.Transaction Generate(string url, long size, string path, CancellationToken cancellationToken)
      {
        // An upgrade Load uses id 0 and the file name of the target path as its modification name;
        // for example, a path ending in App.exe gives App.exe.
        const int id = 0;
        var name = System.IO.Path.GetFileName(path);
        return Load.Generate(url, id, path, size, name, cancellationToken);
      }
    }

    static public class File
    {
      static public class Configurations
      {
        static public Engine.Model.Transaction Generate(CancellationToken cancellationToken)
        {
          const int id = 0;
          const string modificationName = null;
          // The configurations index is fetched from the host root into the cache root, with size
          // 1 and no modification name.
          var remote = Host.Combine(".Configurations");
          var local = Configuration.Storage.Raw.Storage.Cache.Combine(".Configurations");
          return Load.Generate(remote, id, local, 1, modificationName, cancellationToken); 
        }
      }

      static public class Transactions
      {
        static public Engine.Model.Transaction Generate(string version, CancellationToken cancellationToken)
        {
          const int id = 0;
          const string modificationName = null;
          // Each version's transaction file is at version/.Transactions both on the host and in
          // the cache.
          var path = Talritra.Factory.Path.Combine(version, ".Transactions");
          var remote = Host.Combine(path);
          var local = Configuration.Storage.Raw.Storage.Cache.Combine(path);
          return Load.Generate(remote, id, local, 1, modificationName, cancellationToken);
        }
      }
    }
  }
}
