/*
 * Owns the menu item handler and disposes it; ItemProcessor must be assigned before Dispose, or
 * Dispose throws.
 */
using System;

namespace Most.UI.Handlers.Menu
{
    /// <summary>
    /// Обработчики событий и команд
    /// </summary>
    public class MenuHandlers : IDisposable
    {
        #region Data
        public MenuItemHandler ItemProcessor;
        #endregion

        #region Engine IDisposable
        public void Dispose()
        {
            ItemProcessor.Dispose();
        }
        #endregion
    }
}
