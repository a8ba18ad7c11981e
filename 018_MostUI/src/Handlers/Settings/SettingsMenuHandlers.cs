/*
 * Holds the settings menu item processor. Dispose expects ItemProcessor to be assigned and
 * disposes it.
 */
using System;

namespace Most.UI.Handlers.Settings
{
    /// <summary>
    /// Обработчики событий и команд
    /// </summary>
    public class SettingsMenuHandlers : IDisposable
    {
        #region Data
        public SettingsMenuItemProcessor ItemProcessor;
        #endregion

        #region Engine IDisposable
        public void Dispose()
        {
            ItemProcessor.Dispose();
        }
        #endregion
    }
}
