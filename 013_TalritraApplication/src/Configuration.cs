/*
 * Builds a file name from a path with the ".config" extension through its base class.
 */
namespace Talritra.Application
{
  public class Configuration : AssemblyFileNameWithOtherExtension
  {
    #region constructor
    public Configuration(string path) : base(path, ".config")
    {
    }
    #endregion
  }
}
