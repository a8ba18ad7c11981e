using Talritra;
using Most.Common.Services.AutoupdateServise;

namespace Most.UI.Services.ModUpdateDataProvider
{
    /// <summary>
    /// Both levels go to the same Talritra Logger, and errors differ only by the marker after the
    /// prefix.
    /// </summary>
    public class ModUpdateDataProviderLogger : IModUpdateDataProviderLogger
    {
        private const string Prefix = "[ModUpdateDataProvider]";
        private const string ErrorPrefix = "ОШИБКА";

        public void Log(string message)
        {
            Logger.Log($"{Prefix} {message}");
        }

        public void LogError(string message)
        {
            Logger.Log($"{Prefix} {ErrorPrefix}: {message}");
        }
    }
}
