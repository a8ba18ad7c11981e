/*
 * Turns the command line into arguments; when the factory throws, it prints the error with usage
 * text and returns false with a null result.
 */
using Most.Transactions.Putty.Factory;
using System;
namespace Most.Transactions.Putty.Engine
{
  public static class Arguments
  {
    /// <summary>
    /// Parse arguments
    /// </summary>
    public static bool Parse(string[] args, out Most.Transactions.Putty.Arguments arguments)
    {
      try { arguments = Factory.Arguments.Generate(args); }
      catch (Exception ex)
      {
        Factory.Arguments.Trace(ex);
        arguments = null;
      }
      return arguments != null;
    }
  }
}
