/*
 * Loads and saves the .Transactions file in the cache folder using the windows-1251 encoding. Load
 * and Save catch every exception, print it and return false. Deserialize, Serialize and Backup
 * throw instead.
 */
using System;
using Talritra.Factory;
using Talritra.Storage;
using Most.Patch.Model;
using Exception = System.Exception;

namespace Most.Transactions.Putty.Storage
{
  /// <summary>
  /// Transactions storage
  /// </summary>
  public static class Transactions
  {
    /// <summary>
    /// Encoding name
    /// </summary>
    public const string EncodingName = "windows-1251";
    /// <summary>
    /// Deserialize .Transactions
    /// </summary>
    public static bool Load(string path, out Document document)
    {
      try
      {
        document = Deserialize(path);
      }
      catch (Exception ex)
      {
        Logger.Trace(ex);
        document = null;
      }
      return document != null;
    }
    /// <summary>
    /// Serialize .Transactions with backup
    /// </summary>
    public static bool Save(Document document)
    {
      var result = true;
      try
      {
        // The current file is renamed to .backup before writing, so a failure after this point
        // leaves the previous content only in the backup.
        Backup(document.Path);
        Serialize(document);
        File.Hide(document.Path);
      }
      catch (Exception ex)
      {
        Logger.Trace(ex);
        result = false;
      }
      return result;
    }
    /// <summary>
    /// Deserialize .Transactions
    /// </summary>
    public static Document Deserialize(string path)
    {
      Document document = null;
      // The file is always named .Transactions inside the given folder.
      path = Path.Combine(path, ".Transactions");
      if (File.Exists(path))
      {
        // Load failures are rethrown with the path in the message. The original stays as the inner
        // exception, which Logger.Trace also prints.
        try { document = Most.Patch.Storage.Document.Load(path, EncodingName); }
        catch (Exception ex) { throw new Exception($"Cannot load '{path}'", ex); }
      }
      else throw new Exception($"File '{path}' not found");
      return document;
    }
    /// <summary>
    /// Serialize document to .Transactions
    /// </summary>
    public static void Serialize(Document document) => Most.Patch.Storage.Document.Save(document, EncodingName);
    /// <summary>
    /// Rename to .backup
    /// </summary>
    public static void Backup(string from)
    {
      var to = $"{from}.backup";
      Talritra.Storage.File.Rename(from, to);
    }
  }
}
