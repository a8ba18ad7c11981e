using System;

namespace Most.Transactions.Putty
{
  /// <summary>
  /// Logger
  /// </summary>
  public static class Logger
  {
    /// <summary>
    /// Trace a value
    /// </summary>
    public static void Trace(string value) => Console.Write(value);
    /// <summary>
    /// Trace a value with newline
    /// </summary>
    public static void TraceLine(string value) => Console.WriteLine(value);
    /// <summary>
    /// Trace an exception list
    /// </summary>
    public static void Trace(Exception exception)
    {
      // The outermost exception is kept so its full text, with stack trace, is printed after the
      // message chain.
      var title = exception;
      TraceLine("Error:");
      // Walks the inner-exception chain, printing one message per level, outermost first.
      for (; exception != null; exception = exception.InnerException)
        TraceLine(exception.Message);
      TraceLine(title.ToString());
    }
  }
}
