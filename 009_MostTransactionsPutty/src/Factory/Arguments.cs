/*
 * Parses the command line into an Arguments object. The Options list drives both parsing and the
 * usage text. Generate(List) maps each short and long name to its operation. Generate(string[])
 * matches each argument against that map and takes the single non-option argument as the path.
 * Trace prints the error and a usage text built from the same list.
 */
using System;
using System.Collections.Generic;

namespace Most.Transactions.Putty.Factory
{
  /// <summary>
  /// Arguments factory
  /// </summary>
  public static class Arguments
  {
    /// <summary>
    /// Operation type
    /// </summary>
    public enum Operation
    {
      /// <summary>
      /// Make <Id/>
      /// </summary>
      MakeId,
      /// <summary>
      /// Make <Timestamp/>
      /// </summary>
      MakeDateTime,
      /// <summary>
      /// Make <Size/>
      /// </summary>
      MakeSize,
      /// <summary>
      /// Make <Id/>, <Timestamp/> and <Size/>
      /// </summary>
      MakeAll
    }
    /// <summary>
    /// Option
    /// </summary>
    public struct Option
    {
      /// <summary>
      /// Operation
      /// </summary>
      public Operation Operation;
      /// <summary>
      /// Short name
      /// </summary>
      public string ShortName;
      /// <summary>
      /// Long name
      /// </summary>
      public string LongName;
      /// <summary>
      /// Comment
      /// </summary>
      public string Comment;
    }
    /// <summary>
    /// All options
    /// </summary>
    public static List<Option> Options = new List<Option>
    {
      new Option { Operation = Operation.MakeId, ShortName = "-id", LongName = "--id", Comment = "Generate <Id> tag" },
      new Option { Operation = Operation.MakeDateTime, ShortName = "-dt", LongName = "--datetime", Comment = "Generate <Timestamp> tag" },
      new Option { Operation = Operation.MakeSize, ShortName = "-s", LongName = "--size", Comment = "Generate <Size> tag" },
      new Option { Operation = Operation.MakeAll, ShortName = "-a", LongName = "--all", Comment = "Generate <Id>, <Timestamp> and <Size> tags" }
    };
    /// <summary>
    /// Generate options
    /// </summary>
    static Dictionary<string, Operation> Generate(List<Option> options)
    {
      // Both names of an option map to the same operation, so "-s" and "--size" parse alike.
      // Dictionary.Add throws on a repeated key, so every short and long name in Options must be
      // distinct.
      var result = new Dictionary<string, Operation>();
      foreach (var item in options)
      {
        result.Add(item.ShortName, item.Operation);
        result.Add(item.LongName, item.Operation);
      }
      return result;
    }
    /// <summary>
    /// Generate arguments
    /// </summary>
    public static Transactions.Putty.Arguments Generate(string[] args)
    {
      var options = Generate(Options);
      var enabledOptions = new HashSet<Operation>();
      string path = null;
      foreach (var item in args)
      {
        // Empty arguments are skipped rather than taken as the path.
        if (string.IsNullOrEmpty(item))
          continue;
        if (options.TryGetValue(item, out var option))
        {
          // Because this is a set, repeating an option, as in "-s -s", has no further effect.
          enabledOptions.Add(option);
          continue;
        }
        // Matching is exact and case-sensitive, so any argument that is not a listed name, such as
        // "-S", becomes the path. A second such argument throws.
        if (path == null)
          path = item;
        else throw new Exception("Duplicate PATH");
      }
      if (path == null)
        throw new Exception("Expected PATH");
      // MakeAll is passed on separately and the Arguments constructor ORs it into each flag, so
      // "-a" alone enables id, timestamp and size.
      var makeAll = enabledOptions.Contains(Operation.MakeAll);
      var makeId = enabledOptions.Contains(Operation.MakeId);
      var makeDateTime = enabledOptions.Contains(Operation.MakeDateTime);
      var makeSize = enabledOptions.Contains(Operation.MakeSize);
      return new Transactions.Putty.Arguments(path, makeAll, makeId, makeDateTime, makeSize);
    }
    /// <summary>
    /// Trace an exception
    /// </summary>
    public static void Trace(Exception exception)
    {
      // Prints the message, then a usage line built from Options, e.g. "Transactions.Putty [-id]
      // [-dt] [-s] [-a] PATH", then one line per option.
      Logger.TraceLine($"Error: {exception.Message}");
      Logger.TraceLine("Usage:");
      Logger.Trace("Transactions.Putty");
      foreach (var item in Options)
        Logger.Trace($" [{item.ShortName}]");
      Logger.TraceLine(" PATH");
      Logger.TraceLine("PATH - a full path to .Cache\\x.x.x.x");
      Logger.TraceLine("Option:");
      foreach (var item in Options)
        Logger.TraceLine($"\t{item.ShortName} ({item.LongName}) - {item.Comment}");
    }
  }
}
