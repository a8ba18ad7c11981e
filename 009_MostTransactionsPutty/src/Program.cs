namespace Most.Transactions.Putty
{
  internal class Program
  {
    static int Main(string[] args)
    {
      // Short-circuit order matters: loading needs a parsed path, and the engine needs a loaded
      // document.
      if (
        Engine.Arguments.Parse(args, out var arguments) &&
        Storage.Transactions.Load(arguments.Path, out var document) &&
        Engine.Transactions.Putty(arguments, document))
      {
        // Saving happens only after all three steps succeed, so a failed run leaves the list and
        // its backup untouched.
        if (Storage.Transactions.Save(document))
          return 0;
      }
      // A failed step has already printed its error; the exit code tells the caller.
      return 1;
    }
  }
}
