using System;
using System.Collections.Generic;
using System.Globalization;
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
    /// Timestamp format (xs:dateTime to the second)
    /// </summary>
    public const string DateTimeFormat = "yyyy-MM-ddTHH:mm:ss";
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
          // Like Size, only the last entry of a name gets the file's time, so earlier duplicates
          // keep their own Timestamp.
          if (arguments.MakeDateTime)
            PuttyDateTime(item, arguments.Path);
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
    public static bool PuttyDateTime(XElement node, string path) 
    {
      // The entry text is a path relative to the cache folder; the Timestamp becomes the file's
      // last write time in UTC, to the second.
      path = Talritra.Factory.Path.Combine(path, node.Value);
      var result = Talritra.Storage.File.Exists(path);
      // A missing file leaves any existing Timestamp attribute unchanged.
      if (result)
      {
        var attribute = node.Attribute(DateTimeAttributeName);
        // Written in the form the list already uses: with a trailing 'Z' when the entry's
        // Timestamp has one (or has none yet), as XmlSerializer writes a UTC time, else without.
        var format = (attribute == null || attribute.Value.EndsWith("Z"))
          ? DateTimeFormat + "Z"
          : DateTimeFormat;
        var value = System.IO.File.GetLastWriteTimeUtc(path).ToString(format, CultureInfo.InvariantCulture);
        if (attribute == null)
          node.Add(new XAttribute(DateTimeAttributeName, value));
        else attribute.Value = value;
      }
      return result;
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
