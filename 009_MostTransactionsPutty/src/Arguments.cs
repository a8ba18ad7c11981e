using Most.Transactions.Putty.Factory;

namespace Most.Transactions.Putty
{
  /// <summary>
  /// Input arguments
  /// </summary>
  public class Arguments
  {
    /// <summary>
    /// Create input arguments
    /// </summary>
    public Arguments(string path, bool makeAll, bool makeId, bool makeDateTime, bool makeSize)
    {
      // Path is kept as given; it is only checked for being present, not for existing on disk.
      this.Path = path;
      // The all flag turns on every operation, so each property is true when either its own flag
      // or all was given.
      this.MakeId = makeAll || makeId;
      this.MakeDateTime = makeAll || makeDateTime;
      this.MakeSize = makeAll || makeSize;
    }
    /// <summary>
    /// Full path to .Cache\*
    /// </summary>
    public string Path {get; private set; }
    /// <summary>
    /// Generate id
    /// </summary>
    public bool MakeId { get; private set; }
    /// <summary>
    /// Generate timestamp
    /// </summary>
    public bool MakeDateTime { get; private set; }
    /// <summary>
    /// Generate size
    /// </summary>
    public bool MakeSize { get; private set; }
  }
}
