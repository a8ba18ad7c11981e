namespace Most.Engine
{
    /// <summary>
    /// Carries the name of the modification that could not be built from the configuration.
    /// </summary>
    public class InvalidModification : System.Exception
    {
        public InvalidModification(string name, System.Exception innerException = null) : base(Talritra.TalritraException.Format("Most.Engine.Error.InvalidModification.Format", name), innerException)
        {
        }
    }

    /// <summary>
    /// Carries the timestamp and path of the raw transaction that could not be planned.
    /// </summary>
    public class InvalidTransaction : System.Exception
    {
        public InvalidTransaction(System.DateTime timestamp, string path, System.Exception innerException = null) : base(Talritra.TalritraException.Format("Most.Engine.Error.InvalidTransaction.Format", timestamp, path), innerException)
        {
        }
    }

    /// <summary>
    /// Carries the archive and the folder it was being unpacked into.
    /// </summary>
    public class CannotUnpackFile : Talritra.PathException
    {
        public string From { get; }

        public CannotUnpackFile(string from, string path, System.Exception innerException = null) : base(Talritra.TalritraException.Format("Most.Engine.Error.CannotUnpackFile.Format", from, path), path, innerException, true)
        {
            From = from;
        }
    }
}
