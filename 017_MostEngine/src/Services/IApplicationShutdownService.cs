namespace Most.Engine.Services
{
    /// <summary>
    /// Service responsible for application shutdown requests.
    /// </summary>
    public interface IApplicationShutdownService
    {
        /// <summary>
        /// Outcome depends on the tray setting; the application may keep running.
        /// </summary>
        void RequestShutdown();
        /// <summary>
        /// Ends the application regardless of the tray setting.
        /// </summary>
        void ForceShutdown();
    }
}
