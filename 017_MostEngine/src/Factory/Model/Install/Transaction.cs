/*
 * Turns a modification's package and patch files into engine transactions and appends them to a
 * shared list. A package file gets a Load only when it is neither cached nor already queued. It
 * then gets an Unpack from the cache into a mods or res mods folder. A patch file gets the same
 * Load check, followed by a PatchUp. Additions adds at most one Copy, chosen by which enabled
 * modifications it matches. Checking the shared list keeps a file common to several modifications
 * from being loaded or unpacked twice.
 */
using Talritra.Factory;
using Talritra.Storage;
using Most.Configuration.Model;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Most.Configuration.Factory;
using Most.Engine.Factory.Model;
using static Talritra.AppLogger;
using Talritra;
using Most.Modification.Model;
using Most.Engine.Model;

namespace Most.Engine.Factory.Model.Install
{
  public static class Transaction
  {
    static public class Package
    {
      /// <summary>
      /// A null or empty package adds nothing. For each file, its Load (if one is made) is appended
      /// before its Unpack.
      /// </summary>
      static public void Generate(string url, string cachePath, string modsPath, string resModsPath, string modificationName, Modification.Model.Modification.Files package, Engine.Model.Transactions transactions, CancellationToken cancellationToken)
      {
        if (package != null && (0 < package.Count))
        {
          foreach (var file in package)
          {
            Transaction.Download.Generate(url, cachePath, modificationName, file, transactions, cancellationToken);
            Transaction.Unpack.Generate(cachePath, modsPath, resModsPath, modificationName, file, transactions, cancellationToken);
          }
        }
      }
    }

    static public class Download
    {
      static public void Generate(string url, string cachePath, string modificationName, Modification.Model.Modification.File file, Engine.Model.Transactions transactions, CancellationToken cancellationToken)
      {
        // A null file or an empty path adds nothing. The same relative path is joined to cachePath
        // for the local file and to url for the remote one.
        if (!string.IsNullOrEmpty(file?.Path))
        {
          var path = Talritra.Factory.Path.Combine(cachePath, file.Path);
          // Only Load entries with exactly this cache path count. A file shared by two
          // modifications is queued once, under the name of the modification that queued it first.
          var isAdded = transactions.Any(A => A.GetType().Equals(typeof(Engine.Model.Load)) && ((Engine.Model.Load)A).Path == path);
          if (!isAdded)
          {
            var size = file.Size;
            if (Talritra.Storage.File.Exists(path))
            {
              Logger.Log($"Skip load '{path}'");
            }
            else
            {
              var remote = Talritra.Factory.Path.Combine(url, file.Path);
              Engine.Model.Transaction transaction = Model.Transaction.Load.Generate(remote, id: -1, path, size, modificationName, cancellationToken);
              transactions.Append(transaction);
            }
          }
          else
          {
            Logger.Log($"Skip load '{path}'");
          }
        }
      }
    }

    static public class Unpack
    {
      static public void Generate(string cachePath, string modsPath, string resModsPath, string modificationName, Modification.Model.Modification.File file, Engine.Model.Transactions transactions, CancellationToken cancellationToken)
      {
        string from;
        // An empty path queues nothing.
        if (string.IsNullOrEmpty(file.Path))
        {
          return;
        }
        else
        {
          from = Talritra.Factory.Path.Combine(cachePath, file.Path);
        }

        // Duplicates are found by archive path. An archive already queued for unpacking is not
        // unpacked again, even if this file names a different destination.
        var isAdded = transactions.Any(A => A is Engine.Model.Unpack item && item.From == from);
        if (isAdded)
        {
          Logger.Log($"Skip unpack '{from}'");
          return;
        }
        
        var to = GetDestinationPath(file.Destination, modsPath, resModsPath);
        var transaction = Engine.Factory.Model.Transaction.Unpack.Generate(from, to, file.Size, modificationName, cancellationToken);
        transactions.Append(transaction);
      }

      private static string GetDestinationPath(TransactionDestination destination, string modsPath, string resModsPath)
      {
        // Outside the version folder means the parent of the mods or res mods folder. Any other
        // value falls back to the res mods folder itself.
        switch (destination)
        {
          case TransactionDestination.mods_outside_version_folder:
            return GetNormalizedParentPath(modsPath);
          case TransactionDestination.mods_version_folder:
            return NormalizePath(modsPath);
          case TransactionDestination.res_mods_outside_version_folder:
            return GetNormalizedParentPath(resModsPath);
          case TransactionDestination.res_mods_version_folder:
            return NormalizePath(resModsPath);
          default:
            return NormalizePath(resModsPath);
        }
      }

      private static string GetNormalizedParentPath(string path)
      {
        // The path must have a parent, because Directory.GetParent returns null for a root path.
        // With a trailing separator, GetParent returns the folder itself.
        return NormalizePath(Directory.GetParent(path).FullName);
      }

      private static string NormalizePath(string path)
      {
        return Talritra.Factory.Path.Normalize(path);
      }
    }

    static public class Patch
    {      
      static public void Generate(string url, string cachePath, string clientPath, string modsPath, string modificationName, Modification.Model.Modification.File patch, Engine.Model.Transactions transactions, CancellationToken cancellationToken)
      {
        // The patch itself is not deduplicated. Every call with a non-empty path appends a new
        // PatchUp, even when the download is skipped.
        if (!string.IsNullOrEmpty(patch.Path))
        {
          Transaction.Download.Generate(url, cachePath, modificationName, patch, transactions, cancellationToken);

          // This is the same cache path that Download uses, so the PatchUp refers to the file that
          // the Load writes.
          var path = Talritra.Factory.Path.Combine(cachePath, patch.Path);
          var transaction = Engine.Factory.Model.Transaction.Patch.Generate(cachePath, clientPath, modsPath, path, patch.Size, modificationName, cancellationToken);
          transactions.Append(transaction);
        }
      }
    }

    static public class Additions
    {
      const string Name = "Additions";
      static public void Generate(string url, string cachePath, string clientPath, Configuration.Model.Additions additions, Dictionary<string,Modification.Model.Modification> modifications, Engine.Model.Transactions transactions, CancellationToken cancellationToken)
      {
        if (additions != null)
        {
          // Only enabled modifications that the additions cover are compared. For example,
          // CompleteSet {A, B, C} and enabled {A, C, D} give {A, C}. An item listing exactly {A,
          // C} matches; one listing {A} or {A, B, C} does not.
          var modificationNames = new HashSet<string>(additions.CompleteSet.Intersect(modifications.Keys));          
          foreach (var item in additions.Values)
          {
            if (item.ModificationNames.SetEquals(modificationNames))
            {
              var sourcePath = Talritra.Factory.Path.Combine(cachePath, item.From);
              var destinationPath = Talritra.Factory.Path.Combine(clientPath, item.To);
              // Copy.Generate turns the zero size into 1. The copy is filed under the fixed name
              // Additions, not under a modification's name.
              var transaction = Model.Transaction.Copy.Generate(sourcePath, destinationPath, 0, 0, Name, cancellationToken);
              transactions.Append(transaction);
              Logger.Log($"Addition: '{item.From}'");
              // Only the first matching item is used.
              break;
            }
          }
        }
      }
    }
  }
}
