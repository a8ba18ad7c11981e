using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Most.Game.Model.Raw;
using Most.Game.Storage.Model.Raw;
using Most.Patch.Model;

namespace Most.Transactions.Putty.Engine
{
  /// <summary>
  /// Transactions engine
  /// </summary>
  public static class Transactions
  {
    /// <summary>
    /// Transactions node name
    /// </summary>
    public const string TransactionsNodeName = "Transactions";
    /// <summary>
    /// Id attribute name
    /// </summary>
    public const string IdAttributeName = "Id";
    /// <summary>
    /// DateTime attribute name
    /// </summary>
    public const string DateTimeAttributeName = "Timestamp";
    /// <summary>
    /// Size attribute name
    /// </summary>
    public const string SizeAttributeName = "Size";
    /// <summary>
    /// Putty transactions
    /// </summary>
    public static bool Putty(Most.Transactions.Putty.Arguments arguments, Document document)
    {
      var result = true;
      try
      {
        // Entries are the direct children of the Transactions element under the document root.
        var transaction = document.Original.Root.Element(TransactionsNodeName);
        if (transaction == null)
          throw new Exception($"Node '{TransactionsNodeName}' not found");
        var elements = new List<XElement>();
        // Ids start at 1 and follow document order, so three entries get 1, 2 and 3.
        var id = 1;
        foreach (var item in transaction.Elements())
        {
          if (arguments.MakeId)
            id = PuttyId(item, id);
          if (arguments.MakeDateTime)
            PuttyDateTime(item);
          elements.Add(item);
        }
        // Later entries are visited first, so for a repeated file name the last entry is the one
        // whose size is written.
        elements.Reverse();
        var files = GetFiles(arguments.Path);
        var notExistFilesInStorage = new HashSet<string>();
        var notExistFilesInFiles = new HashSet<string>();
        foreach (var item in elements)
        {
          var hash = Talritra.Factory.Path.Normalize(item.Value);
          // Only the first visit of each normalized name is processed; earlier duplicates keep
          // their old size.
          if (notExistFilesInFiles.Contains(hash))
            continue;
          if (arguments.MakeSize)
          {
            if (!PuttySize(item, arguments.Path))
              notExistFilesInStorage.Add(hash);
          }
          // The name is marked as listed even when the file is missing, so the missing report
          // stays one line per name.
          notExistFilesInFiles.Add(hash);
        }
        // What remains after removing listed names are files on disk that the list does not
        // mention.
        files.ExceptWith(notExistFilesInFiles);
        // The list file itself is on disk but never listed, so it is removed from the unlisted
        // report.
        files.Remove(".Transactions");
        Trace("Disk", notExistFilesInStorage);
        Trace(".Transactions", files);
      }
      catch(Exception ex)
      {
        Logger.Trace(ex);
        result = false;
      }
      return result;
    }
    /// <summary>
    /// Putty id
    /// </summary>
    public static int PuttyId(XElement node, int id)
    {
      var attribute = node.Attribute(IdAttributeName);
      if(attribute == null)
        node.Add(new XAttribute(IdAttributeName, id.ToString()));
      else attribute.Value = id.ToString();
      // Returns the next id so the caller can chain calls.
      return ++id;
    }
    /// <summary>
    /// Putty DateTime
    /// </summary>
    public static void PuttyDateTime(XElement node) 
    {
      var attribute = node.Attribute(DateTimeAttributeName);
    }
    /// <summary>
    /// Putty Size
    /// </summary>
    public static bool PuttySize(XElement node, string path)
    {
      var value = node.Value;
      // The entry text is a path relative to the cache folder.
      path = Talritra.Factory.Path.Combine(path, value);
      var result = GetSize(path, out var size);
      // A missing file leaves any existing Size attribute unchanged.
      if(result)
      {
        var attribute = node.Attribute(SizeAttributeName);
        if (attribute == null)
          node.Add(new XAttribute(SizeAttributeName, size.ToString()));
        else attribute.Value = size.ToString();
      }
      return result;
    }
    /// <summary>
    /// Get file size
    /// </summary>
    static bool GetSize(string path, out long size)
    {
      var result = Talritra.Storage.File.Exists(path);
      // A missing file reports size 0 and false.
      size = result ? Talritra.Storage.File.Size(path) : 0;
      return result;
    }
    /// <summary>
    /// Get files
    /// </summary>
    static HashSet<string> GetFiles(string path)
    {
      var result = new HashSet<string>();
      foreach (var file in Files.Deserialize(path))
      {
        // Names are normalized the same way as entry text so the two sets can be compared.
        var name = Talritra.Factory.Path.Normalize(file.Name);
        result.Add(name);
      }
      return result;
    }
    /// <summary>
    /// Trace non exist files
    /// </summary>
    static void Trace(string title, HashSet<string> fileNames)
    {
      Logger.TraceLine($"[{title}] Not exist files: {fileNames.Count}");
      foreach (var item in fileNames)
        Logger.TraceLine(item);
    }
  }
}
