/*
 * Defines the exceptions raised when the configuration cache is locked, cannot be locked or
 * unlocked, fails verification, or fails to load, download, update, share or apply. Each one gets
 * its message text from Talritra.TalritraException: Message takes only a key, while Format also
 * takes arguments such as a file name, versions, counts, a name or a url. Every type except the
 * three cache-lock ones also accepts an optional inner exception and passes it to
 * System.Exception, so the original cause stays attached when a lower-level failure is wrapped.
 */
namespace Most.Configuration
{
    /// <summary>
    /// Takes no arguments, so its message is fixed by the key and carries no detail about which
    /// cache or lock file is involved.
    /// </summary>
    public class CacheIsLocked : System.Exception
    {
        public CacheIsLocked() : base(Talritra.TalritraException.Message("Most.Configurations.Error.Cache.IsLocked.Message"))
        {
        }
    }

    /// <summary>
    /// Не могу создать файл запрета на открытие обновлений
    /// </summary>
    public class CannotLockCache : System.Exception
    {
        /// <summary>
        /// Не могу создать файл запрета на открытие обновлений
        /// </summary>
        public CannotLockCache() : base(Talritra.TalritraException.Message("Most.Configurations.Error.Cache.Lock.Message"))
        {
        }
    }

    /// <summary>
    /// Не могу удалить файл запрета на открытие обновлений
    /// </summary>
    public class CannotUnlockCache : System.Exception
    {
        /// <summary>
        /// Не могу удалить файл запрета на открытие обновлений
        /// </summary>
        public CannotUnlockCache() : base(Talritra.TalritraException.Message("Most.Configurations.Error.Cache.Unlock.Message"))
        {
        }
    }

    /// <summary>
    /// The verifiers throw this when a file's Version attribute differs from the version listed in
    /// the .Configurations index. The expected value comes first, then the value read from the
    /// file.
    /// </summary>
    public class VersionBroken : System.Exception
    {
        public VersionBroken(string fileName, string expectedVersion, string actualVersion, System.Exception innerException = null) : base(Talritra.TalritraException.Format("Most.Configurations.Error.VersionBroken.Format", fileName, expectedVersion, actualVersion), innerException)
        {
        }
    }

    /// <summary>
    /// Verifier.Transactions throws this when the number of transactions read from a version's
    /// .Transactions file differs from the count stored for that version in the index.
    /// </summary>
    public class CountBroken : System.Exception
    {
        public CountBroken(string fileName, int expectedCount, int actualCount, System.Exception innerException = null) : base(Talritra.TalritraException.Format("Most.Configurations.Error.NumbersBroken.Format", fileName, expectedCount, actualCount), innerException)
        {
        }
    }

    public class LocalizationsNotFound : System.Exception
    {
        public LocalizationsNotFound(string name, System.Exception innerException = null) : base(Talritra.TalritraException.Format("Most.Configurations.Error.LocalizationNotFound.Format", name), innerException)
        {
        }
    }

    /// <summary>
    /// Unlike VersionBroken, the caller cannot choose the file name: the literal ".Transactions" is
    /// always passed as the first format argument, followed by the version.
    /// </summary>
    public class TransactionsBroken : System.Exception
    {
        public TransactionsBroken(string version, System.Exception innerException = null) : base(Talritra.TalritraException.Format("Most.Configurations.Error.TransactionBroken.Format", ".Transactions", version), innerException)
        {
        }
    }

    /// <summary>
    /// Verifier.Additions throws this for the first addition value name that the version's
    /// configuration does not contain. The format arguments are the version, the literal
    /// ".Additions" and that name, in that order.
    /// </summary>
    public class InvalidAddition : System.Exception
    {
        public InvalidAddition(string version, string name, System.Exception innerException = null) : base(Talritra.TalritraException.Format("Most.Configurations.Error.InvalidAddition.Format", version, ".Additions", name), innerException)
        {
        }
    }

    /// <summary>
    /// Raw.Configurations.Deserialize wraps any read failure of the index in this type and logs it
    /// rather than throwing it, so callers see a null result instead of this exception.
    /// </summary>
    public class LoadFailed : System.Exception
    {
        public LoadFailed(System.Exception innerException = null) : base(Talritra.TalritraException.Message("Most.Configurations.Error.LoadFailed.Message"), innerException)
        {
        }
    }

    public class DownloadFailed : System.Exception
    {
        /// <summary>
        /// The url is only used as a format argument for the message and is not kept as a separate
        /// property.
        /// </summary>
        public DownloadFailed(string url, System.Exception innerException = null) : base(Talritra.TalritraException.Format("Most.Configurations.Error.DownloadFailed.Format", url), innerException)
        {
        }
    }

    public class UpdateFailed : System.Exception
    {
        public UpdateFailed(System.Exception innerException = null) : base(Talritra.TalritraException.Message("Most.Configurations.Error.UpdateFailed.Message"), innerException)
        {
        }
    }

    public class SharedFailed : System.Exception
    {
        public SharedFailed(System.Exception innerException = null) : base(Talritra.TalritraException.Message("Most.Configurations.Error.SharedFailed.Message"), innerException)
        {
        }
    }

    public class ApplyFailed : System.Exception
    {
        /// <summary>
        /// Same shape as DownloadFailed: a url goes into the message and the cause goes into
        /// InnerException.
        /// </summary>
        public ApplyFailed(string url, System.Exception innerException = null) : base(Talritra.TalritraException.Format("Most.Configurations.Error.ApplyFailed.Format", url), innerException)
        {
        }
    }
}
